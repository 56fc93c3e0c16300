/*
 * Turns a runner result, request params and operation into serialized response messages;
 * ResponseBuilder implements it.
 */
using System.Collections.Generic;
using SharedModels;
using SharedModels.Entities;

namespace RabbitMQOperator.Interfaces
{
    public interface IResponseBuilder
    {
        IEnumerable<string> Build(PowerShellExecutionResult executionResult, RequestParams requestParams, string operation);
    }
}
