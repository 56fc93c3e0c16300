/*
 * Contract for checking one field of a JSON request, returning failure text through error.
 */
using Newtonsoft.Json.Linq;

namespace NetConnectors.Communication.FieldsMap
{
    public interface IFieldValidator
    {
        bool Validate(JObject request, out string error);
    }
}
