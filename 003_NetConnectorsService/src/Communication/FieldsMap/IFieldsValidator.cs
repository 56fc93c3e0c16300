/*
 * Declares the same Validate(request, out error) shape as IFieldValidator, as a separate type.
 */
using Newtonsoft.Json.Linq;

namespace NetConnectors.Communication.FieldsMap
{
    public interface IFieldsValidator
    {
        bool Validate(JObject request, out string error);
    }
}
