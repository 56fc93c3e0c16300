/*
 * Base for mappers that copy one value from parsed request JSON into a request-parameters builder.
 * Fill only forwards to the subclass's FillMap.
 */
using Newtonsoft.Json.Linq;
using static SharedModels.Entities.RequestParams;

namespace NetConnectors.Communication.FieldsMap
{
    public abstract class FieldMapper : IFieldMapper
    {
        public void Fill(RequestParamsBuilder requestParams, JObject json)
        {
            FillMap(requestParams, json);
        }

        protected abstract void FillMap(RequestParamsBuilder requestParams, JObject json);
    }
}
