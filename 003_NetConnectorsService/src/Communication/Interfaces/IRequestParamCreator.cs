/*
 * Contract that turns a JSON string into RequestParams, also exposes the builder directly, and
 * validates the JSON, returning an error message through an out parameter.
 */
using SharedModels.Entities;
using static SharedModels.Entities.RequestParams;

namespace NetConnectors.Communication.Interfaces
{
    public interface IRequestParamCreator
    {
        RequestParams Create(string json);

        RequestParamsBuilder GetBuilder(string json);

        bool ValidateRequest(string json, out string error);
    }
}
