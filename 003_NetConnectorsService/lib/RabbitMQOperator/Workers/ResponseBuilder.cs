/*
 * Splits a result's objects into slices of the configured size and serializes one JSON message per
 * slice. Every message repeats the request ID, operation, overall status and all error messages. A
 * batch size of 0 means a single message, and a result with no objects still yields exactly one
 * message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LogCmdlet.API.Interfaces;
using Newtonsoft.Json;
using RabbitMQOperator.Interfaces;
using SharedModels;
using SharedModels.Entities;
using SharedModels.Enums;

namespace RabbitMQOperator.Workers
{
    /// <summary>
    /// Turns a runner's result into response messages of at most batchSize result objects each
    /// </summary>
    public class ResponseBuilder : IResponseBuilder
    {
        /// <summary>
        /// The status is FAILURE whenever the result has any error message, even if objects were
        /// returned as well.
        /// </summary>
        public const string SuccessStatus = "SUCCESS";
        public const string FailureStatus = "FAILURE";

        private readonly ILogManager _logManager;
        private readonly uint _batchSize;

        public ResponseBuilder(ILogManager logManager, uint batchSize)
        {
            _logManager = logManager;
            _batchSize = batchSize;
        }

        public IEnumerable<string> Build(PowerShellExecutionResult executionResult, RequestParams requestParams, string operation)
        {
            // A null object list is treated as empty.
            var objects = executionResult.Objects ?? new List<object>();
            // With 0, all objects go into one message. Math.Max keeps the step at least 1, so the
            // loop still advances when there are no objects.
            var batchSize = _batchSize == 0 ? Math.Max(objects.Count, 1) : (int)_batchSize;
            var status = executionResult.ErrorMessages.Count == 0 ? SuccessStatus : FailureStatus;
            var messages = new List<string>();

            // The start == 0 test forces one pass even with no objects. For example, 5 objects
            // with batch size 2 give starts 0, 2 and 4, so three messages with 2, 2 and 1 objects;
            // 0 objects give a single message with an empty list.
            for (var start = 0; start == 0 || start < objects.Count; start += batchSize)
            {
                // The anonymous type's member names become the JSON keys: requestID, operation,
                // status, errorMessages and objects. The lazy Skip/Take slice is serialized at
                // once, inside the same pass.
                messages.Add(JsonConvert.SerializeObject(new
                {
                    requestID = requestParams.RequestId,
                    operation,
                    status,
                    errorMessages = executionResult.ErrorMessages,
                    objects = objects.Skip(start).Take(batchSize)
                }));
            }

            _logManager?.WriteDBLog((int)LogLevel.Debug, $"{status} response of {objects.Count} objects built as {messages.Count} messages",
                nameof(ResponseBuilder), requestParams.RequestId);
            return messages;
        }
    }
}
