using Newtonsoft.Json.Linq;

namespace NetConnectors.Communication.FieldsMap.Validators
{
    internal partial class AttributesValidator : IFieldValidator
    {
    }
}
