/*
 * Sends a result's responses through a given ISender; LogResponse switches on logging each
 * message, as ResponseSender does.
 */
using System.Threading.Tasks;
using SharedModels;
using SharedModels.Entities;

namespace RabbitMQOperator.Interfaces
{
    public interface IResponseSender
    {
        bool LogResponse { get; set; }

        Task Send(PowerShellExecutionResult executionResult, RequestParams requestParams, string operation, ISender sender);
    }
}
