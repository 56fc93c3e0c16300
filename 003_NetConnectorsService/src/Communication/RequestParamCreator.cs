/*
 * Turns a raw request JSON string into request parameters by running every registered field mapper
 * over the parsed object. It also validates the same JSON through the field validators.
 */
using Newtonsoft.Json.Linq;
using NetConnectors.Communication.FieldsMap;
using NetConnectors.Communication.Interfaces;
using static SharedModels.Entities.RequestParams;

namespace NetConnectors.Communication
{
    internal class RequestParamCreator : IRequestParamCreator
    {
        private IFieldMapper[] _fieldMappers;
        private IFieldsValidator _fieldsValidator;

        public RequestParamCreator(IFieldMapper[] fieldMappers, IFieldsValidator fieldsValidator)
        {
            _fieldMappers = fieldMappers;
            _fieldsValidator = fieldsValidator;
        }

        public SharedModels.Entities.RequestParams Create(string json)
        {
            return GetBuilder(json).Build();
        }

        public RequestParamsBuilder GetBuilder(string json)
        {
            // JObject.Parse throws on malformed JSON or a non-object root. In
            // RabbitMQDataWorker.ExecuteRequest that exception leads to a NAck.
            JObject jsonObject = JObject.Parse(json);
            RequestParamsBuilder reqParams = new RequestParamsBuilder();

            // The mappers run in array order on one shared builder.
            foreach (IFieldMapper fieldMapper in _fieldMappers)
                fieldMapper.Fill(reqParams, jsonObject);

            // This is set after the mappers, so the application ID always comes from
            // ConnectorApplication and never from the request.
            reqParams.SetApplicationID(ConnectorApplication.GetApplicationID());

            return reqParams;
        }

        public bool ValidateRequest(string json, out string error)
        {
            error = string.Empty;
            // The JSON is parsed again here, independently of GetBuilder, so validation does not
            // depend on a builder having been created.
            JObject jsonObject = JObject.Parse(json);
            return _fieldsValidator.Validate(jsonObject, out error);
        }
    }
}
