/*
 * Asks the builder for the response messages and sends them one at a time through the ISender the
 * caller passes in. When LogResponse is set, each message is logged first, with its passwords
 * masked.
 */
using System.Threading.Tasks;
using LogCmdlet.API.Interfaces;
using RabbitMQOperator.Interfaces;
using SharedModels;
using SharedModels.Entities;
using SharedModels.Enums;

namespace RabbitMQOperator.Workers
{
    /// <summary>
    /// Sends each response message through the given sender
    /// </summary>
    public class ResponseSender : IResponseSender
    {
        private readonly IResponseBuilder _responseBuilder;
        private readonly ILogManager _logManager;
        private readonly IJSONHidePassword _passwordHider;

        public ResponseSender(IResponseBuilder responseBuilder, ILogManager logManager, IJSONHidePassword passwordHider)
        {
            _responseBuilder = responseBuilder;
            _logManager = logManager;
            _passwordHider = passwordHider;
        }

        public bool LogResponse { get; set; }

        public async Task Send(PowerShellExecutionResult executionResult, RequestParams requestParams, string operation, ISender sender)
        {
            // Messages go out in the builder's order, and each send is awaited before the next. If
            // one send throws, the rest are not sent.
            foreach (var message in _responseBuilder.Build(executionResult, requestParams, operation))
            {
                if (LogResponse)
                {
                    // Logged at Info, so the log manager's threshold still applies. If the hider
                    // cannot parse the message, the log shows empty quotes instead of the raw
                    // text.
                    _logManager?.WriteDBLog((int)LogLevel.Info, $"Sending response '{_passwordHider.HidePassword(message)}'", nameof(ResponseSender),
                        requestParams.RequestId, requestParams.IdentityValue);
                }

                await sender.SendRequest(message);
            }
        }
    }
}
