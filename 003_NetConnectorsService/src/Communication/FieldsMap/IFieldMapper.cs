/*
 * Contract for copying values from a parsed JSON request into a RequestParamsBuilder.
 */
using Newtonsoft.Json.Linq;
using static SharedModels.Entities.RequestParams;

namespace NetConnectors.Communication.FieldsMap
{
    public interface IFieldMapper
    {
        void Fill(RequestParamsBuilder requestParams, JObject json);
    }
}
