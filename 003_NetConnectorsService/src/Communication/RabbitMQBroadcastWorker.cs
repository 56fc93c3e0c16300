/*
 * Keeps a broadcast receiver connected to RabbitMQ and answers each health-check request it
 * delivers. Start, CheckConnection and UpdateConfig all lead to ReCreateBroadcastReceiver under
 * one lock. That method disposes any old receiver and builds a new one only while RabbitMQ is
 * enabled. Each incoming message is acknowledged, logged with passwords masked and validated. It
 * is then either answered at once or handed to an external runner process over a named pipe, and
 * the runner's reply becomes an Ok or Error broadcast response. Dispose clears the container and
 * parameters, so every entry point checks _isDisposed before using them.
 */
using LogCmdlet.API.Interfaces;
using NetConnectors.Communication.Enums;
using NetConnectors.Communication.Interfaces;
using NetConnectors.Communication.Models;
using NetConnectors.Helpers;
using NetConnectors.Interfaces;
using NetConnectors.IPC.Interfaces;
using RabbitMQOperator.Communication;
using RabbitMQOperator.Entities;
using RabbitMQOperator.Interfaces;
using SharedModels;
using SharedModels.Enums;
using System;
using System.Reflection;
using System.Threading.Tasks;
using IPCommunicator.Interfaces;
using static NetConnectors.Extensions.StringExtensions;
using Autofac;
using IPCommunicator.Models;
using Newtonsoft.Json;

namespace NetConnectors.Communication
{
    internal class RabbitMQBroadcastWorker : IRabbitMQWorker
    {
        private const string WorkerType = "Broadcast";
        private bool _isDisposed = false;
        /// <summary>
        /// Guards the receiver field and the parameter swap. A C# lock is reentrant, so
        /// CheckConnection and UpdateConfig can call ReCreateBroadcastReceiver while they already
        /// hold it.
        /// </summary>
        private readonly object _lockReceiver = new object();
        private IContainer _container;
        private RabbitMQConnectionParams _rabbitMQConnectionParams;
        private IReceiver<ReceiveMessageArgs> _broadcastReceiver;
        private ILogManager _logManager;
        /// <summary>
        /// Used twice: as the timeout argument on the runner's command line and as the pipe wait in
        /// minutes. A value of 1 gives the runner a 60-second window.
        /// </summary>
        private const ushort PowerShellRunnerTimeoutMin = 1;

        /// <summary>
        /// Returns the current parameters, which UpdateConfig replaces and Dispose sets to null.
        /// </summary>
        public RabbitMQConnectionParams ConnectionParams { get { return _rabbitMQConnectionParams; } }

        public RabbitMQBroadcastWorker(IContainer container, RabbitMQConnectionParams rabbitMQConnectionParams)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
            _rabbitMQConnectionParams = rabbitMQConnectionParams ?? throw new ArgumentNullException(nameof(rabbitMQConnectionParams));
            // The log manager is resolved once from the root container and kept after Dispose
            // clears the container.
            _logManager = container.Resolve<ILogManager>();
        }

        public void Start()
        {
            // ReCreateBroadcastReceiver logs creation failures instead of throwing them, so Start
            // does not fail when the broker is unreachable and a later CheckConnection can try
            // again.
            ReCreateBroadcastReceiver();
        }

        public void CheckConnection()
        {
            // Checked outside the lock to skip locking once disposed, and again inside because
            // Dispose may have finished while this call waited for the lock.
            if (_isDisposed) { return; }
            lock (_lockReceiver)
            {
                if (_isDisposed) { return; }

                // When RabbitMQ has been disabled in config, an existing receiver is torn down
                // instead of recreated.
                if (_rabbitMQConnectionParams.IsRabbitMQEnabled)
                {
                    if (_broadcastReceiver == null)
                    {
                        WriteBroadcastLog(LogLevel.Debug, "receiver is null while checking connection. Creating it back.", ReflectionHelper.GetFullMethodName(1));
                        ReCreateBroadcastReceiver();
                    }
                    else if (!_broadcastReceiver.IsOpen)
                    {
                        WriteBroadcastLog(LogLevel.Debug, "receiver is not open while checking connection. Creating it back.", ReflectionHelper.GetFullMethodName(1));
                        ReCreateBroadcastReceiver();
                    }
                    else
                    {
                        WriteBroadcastLog(LogLevel.Debug, "receiver is already open. No action needed.", ReflectionHelper.GetFullMethodName(1));
                    }
                }
                else
                {
                    DisposeReceiver();
                }
            }
        }

        private void ReCreateBroadcastReceiver()
        {
            if (_isDisposed) { return; }
            try
            {
                lock (_lockReceiver)
                {
                    if (_isDisposed) { return; }
                    // The lifetime scope only supplies the creator. The receiver it creates stays
                    // in _broadcastReceiver after this using block ends.
                    using (var lifetimeScope = _container.BeginLifetimeScope())
                    {
                        var rabbitBroadcastReceiverCreator = lifetimeScope.Resolve<IDataBroadcastReceiverCreator>();

                        // Disposing first detaches the handlers from the old receiver, so a
                        // recreated receiver never leaves two subscriptions feeding
                        // ExecuteRequest.
                        if (_broadcastReceiver != null)
                        {
                            WriteBroadcastLog(LogLevel.Debug, $"receiver is not null, disposing it first");
                            DisposeReceiver();
                        }

                        // This check comes after the disposal on purpose: a config update that
                        // disables RabbitMQ still closes the running receiver and leaves the field
                        // null.
                        if (!_rabbitMQConnectionParams.IsRabbitMQEnabled)
                        {
                            WriteBroadcastLog(LogLevel.Info, "RabbitMQ is not enabled in config file (IsRabbitMQEnabled = false). Skiping.");
                            DisposeReceiver(); //also at update config - if disabled on config file updated
                            return;
                        }

                        WriteBroadcastLog(LogLevel.Debug, "Subscribing on received broadcast event (LorneTix dashboard status responder)");
                        _broadcastReceiver = rabbitBroadcastReceiverCreator.Create(_rabbitMQConnectionParams);

                        // The handlers are attached before RunAsync, so they are already in place
                        // when the receiver starts running.
                        _broadcastReceiver.OnRequestReceived += BrokerReceiver_RequestReceived;
                        _broadcastReceiver.OnError += OnBrokerError;
                        _broadcastReceiver.OnInfo += OnBrokerInfo;

                        // Blocks until the receiver has started while still holding the lock, so
                        // concurrent CheckConnection, UpdateConfig or Dispose calls wait for it.
                        _broadcastReceiver.RunAsync().Wait();
                    }
                }
            }
            catch (Exception ex)
            {
                // Written straight to the log manager rather than through WriteBroadcastLog, so it
                // is recorded even when status logging is off. The exception is then swallowed.
                _logManager?.WriteToAllLogs(LogLevel.Fatal.ToInt32(), $"Error creating Broadcast receiver: {ex.Message}");
            }
        }

        private void OnBrokerInfo(object sender, string e)
        {
            WriteBroadcastLog(LogLevel.Info, $"Broadcast info at '{sender}' - '{e}'");
        }

        private void OnBrokerError(object sender, string e)
        {
            WriteBroadcastLog(LogLevel.Error, $"Broadcast error at '{sender}' - '{e}'");
        }

        /// <summary>
        /// As an async void event handler its caller does not await it, so ExecuteRequest catches
        /// its own exceptions.
        /// </summary>
        private async void BrokerReceiver_RequestReceived(object sender, ReceiveMessageArgs e)
        {
            WriteBroadcastLog(LogLevel.Debug, "received message");
            await ExecuteRequest(e);
        }

        private async Task ExecuteRequest(ReceiveMessageArgs e)
        {
            var methodName = ReflectionHelper.GetFullMethodName(1);
            try
            {
                // After Dispose the container is null, so the message is negatively acknowledged
                // instead of processed.
                if (_isDisposed)
                {
                    e.NAck();
                    return;
                }

                WriteBroadcastLog(LogLevel.Debug, "Processing broadcast healthcheck request. Firstly sending ACK (no sense to hold it till the end)", methodName);
                // Acknowledged before any work is done, so the broker does not redeliver this
                // request even if validation, the runner or the response fails later.
                e.Ack();

                var requestParams = _container.Resolve<IRequestParamCreator>()
                                            .GetBuilder(e.Message)
                                            .SetQueueName(e.ReplyToUrl)
                                            .SetTypeID(e.TypeId)
                                            .SetCorrelationID(e.CorrelationId)
                                            .Build();

                // Falls back to a fresh GUID when the request carries no id, so every log line and
                // the runner header share one request id.
                var requestGUID = requestParams.RequestId ?? Guid.NewGuid().ToString();

                WriteBroadcastLog(LogLevel.Debug, $"received request: Openration {e.Operation}, " +
                    $"Assigned requestGUID is '{requestGUID}', ReplyToUrl = {e.ReplyToUrl ?? string.Empty}", methodName, requestGUID);

                string jsonMessage;
                // Only the masked copy is logged; the original e.Message still goes to the
                // validator and the runner. The error handler is detached before the hider is
                // disposed.
                using (var passwordHider = _container.Resolve<IJSONHidePassword>())
                {
                    passwordHider.OnError += PasswordHider_OnError;
                    jsonMessage = passwordHider.HidePassword(e.Message);
                    WriteBroadcastLog(LogLevel.Info, jsonMessage, methodName, requestGUID);
                    passwordHider.OnError -= PasswordHider_OnError;
                }

                // An invalid request is still answered. receivedRequest is whatever the validator
                // returned, and it supplies the ids for the error response.
                var broadcastValidationResult = _container.Resolve<IBroadcastRequestValidator>().ValidateRequest(e.Message);
                var receivedRequest = broadcastValidationResult.BroadcastRequest;
                if (!broadcastValidationResult.IsValid)
                {
                    WriteBroadcastLog(LogLevel.Error, $"going to send broadcast failure response: {broadcastValidationResult.ErrorMessage}", methodName, requestGUID);
                    SendBroadcastResponse(receivedRequest, BroadcastResultType.Error, $"Broadcast request if wrongly formatted and cannot be processed. Error: {broadcastValidationResult.ErrorMessage}");
                    return;
                }

                WriteBroadcastLog(LogLevel.Debug, "Broadcast message validated, proceeding", methodName, requestGUID);

                // With health checks disabled, a valid request is answered Ok without starting the
                // runner.
                if (_rabbitMQConnectionParams.DisableManSysHealthcheckRequests)
                {
                    WriteBroadcastLog(LogLevel.Debug, "DisableManSysHealthcheckRequests is set to true. Skipping healthcheck request processing", methodName, requestGUID);
                    WriteBroadcastLog(LogLevel.Debug, "sending SUCCESS broadcast response", methodName, requestGUID);
                    SendBroadcastResponse(receivedRequest, BroadcastResultType.Ok);
                    return;
                }
                var operation = e.Operation;
                var currentDir = GetExecutingDirectoryName();
                var pipeName = _container.Resolve<IPipeHelper>()
                                        .CreatePipeName();
                // Space-separated positional arguments in a fixed order: pipe name, log level,
                // connector name, timeout in minutes, log size, this assembly's directory, request
                // id and operation. The string values are passed through ToConsoleString.
                string paramString =
                $"{pipeName} " +
                $"{_rabbitMQConnectionParams.LogLevel} " +
                $"{_rabbitMQConnectionParams.ConnectorName.ToConsoleString()} " +
                                    $"{PowerShellRunnerTimeoutMin} " +
                $"{_rabbitMQConnectionParams.LogSize} " +
                $"{currentDir.ToConsoleString()} " +
                $"{requestGUID} " +
                $"{operation.ToConsoleString()}";

                //headers to pass to the lorneTixPowershellRunner
                var iPHeaderParams = new IPHeaderParams
                {
                    ConnectorOperation = operation,
                    MinLogLevel = _rabbitMQConnectionParams.LogLevel,
                    RequestID = requestGUID,
                    ConnectorName = _rabbitMQConnectionParams.ConnectorName,
                    SaveSimulationRequest = _rabbitMQConnectionParams.IsSaveRequestEnabled,
                    BatchSize = (int)_rabbitMQConnectionParams.SearchResponseBatchSize,
                    RequestParams = requestParams,
                    IsStatusLogEnabled = _rabbitMQConnectionParams.IsStatusLogEnabled
                };

                WriteBroadcastLog(LogLevel.Debug,
                           $"prepared iPHeader to pass to Request runner '{iPHeaderParams}'", methodName, requestGUID);

                // The runner gets the raw message body plus the JSON-serialized header. The same
                // pipe name goes into the process arguments and into the pipe client call.
                MessageInfo requestMessageForRunner = new MessageInfo()
                {
                    Data = e.Message,
                    Header = JsonConvert.SerializeObject(iPHeaderParams)
                };

                using (var processProxy = _container.Resolve<IProcessProxy>())
                {
                    WriteBroadcastLog(LogLevel.Debug,
                              $"starting request runner by path = {_rabbitMQConnectionParams.RequestRunnerPath}, with args={paramString}", methodName, requestGUID);
                    // The process is started before the pipe client sends its request; the shared
                    // pipe name links the two.
                    processProxy.Start(paramString, _rabbitMQConnectionParams.RequestRunnerPath);

                    var client = _container.Resolve<IPipesClient>();
                    var clientAwaitTimeout = TimeSpan.FromMinutes(PowerShellRunnerTimeoutMin);

                    WriteBroadcastLog(LogLevel.Debug,
                     $"starting request runner (awaiting max: '{clientAwaitTimeout.TotalSeconds} sec.')", methodName, requestGUID);
                    // Waits at most one minute. A null reply is treated below as a crash or a
                    // timeout.
                    var runnerResponse = await client.RequestProcessing(requestMessageForRunner, clientAwaitTimeout, pipeName);

                    WriteBroadcastLog(LogLevel.Debug, "runner finished working, collecting response", methodName, requestGUID);

                    if (runnerResponse != null)
                    {
                        // Success means the runner's result lists no error messages. For example,
                        // ["a", "b"] becomes the lastError "a || b".
                        var executionResult = JsonConvert.DeserializeObject<PowerShellExecutionResult>(runnerResponse.Data);
                        if (executionResult.ErrorMessages.Count > 0)
                        {
                            var errorList = string.Join(" || ", executionResult.ErrorMessages);

                            WriteBroadcastLog(LogLevel.Debug, $"sending FAILURE broadcast response: Error {errorList}", methodName, requestGUID);
                            SendBroadcastResponse(receivedRequest, BroadcastResultType.Error, errorList);
                        }
                        else
                        {
                            WriteBroadcastLog(LogLevel.Debug, "sending SUCCESS broadcast response", methodName, requestGUID);
                            SendBroadcastResponse(receivedRequest, BroadcastResultType.Ok);
                        }
                    }
                    else
                    {
                        string errMessage = "runnerResponse was null. Request runner crashed or operation timeout was reached.";
                        WriteBroadcastLog(LogLevel.Error, errMessage, methodName, requestGUID, true);

                        WriteBroadcastLog(LogLevel.Debug, "sending FAILURE broadcast response", methodName, requestGUID);
                        SendBroadcastResponse(receivedRequest, BroadcastResultType.Error, errMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                // Written to all logs regardless of the status-log switch. The exception is not
                // rethrown, and no broadcast response is sent for it.
                WriteBroadcastLog(LogLevel.Fatal, $"Exception while handling LorneTix request {ex}", methodName, writeToAllLogs: true);
                //just skipping. possibly we wont be able to even create a log file.
            }
        }

        /// <summary>
        /// Each response gets a new GUID plus the connector and managed-system ids taken from the
        /// request. lastError is filled only for Error, so an Ok response carries an empty string.
        /// </summary>
        private void SendBroadcastResponse(BroadcastRequest broadcastRequest, BroadcastResultType broadcastResult, string errorMessage = "")
        {
            var timeService = _container.Resolve<ITimeHelper>();
            var responseMessage = new BroadcastConnectorResponse(_container.Resolve<IGuidGenerator>().GenerateGuidAsString())
            {
                connectorId = broadcastRequest.managedSystem.connectorId,
                managedSystemId = broadcastRequest.managedSystem.id,
                status = broadcastResult,
                date = timeService.GetCurrentTimeString(),
                host = ConnectorApplication.GetHostAddress(),
                applicationId = ConnectorApplication.GetApplicationID(),
                lastError = broadcastResult == BroadcastResultType.Error ? errorMessage : ""
            };

            // A new sender is created for every response and disposed after the blocking send
            // completes.
            using (var resp = _container.Resolve<IRabbitMQBroadcastSenderCreator>().CreateSender(_rabbitMQConnectionParams))
            {
                var jsonResp = JsonConvert.SerializeObject(responseMessage);
                WriteBroadcastLog(LogLevel.Debug, $"sending broadcast response - '{jsonResp}'");
                resp.SendRequest(jsonResp).Wait();
            }
        }

        private string GetExecutingDirectoryName()
        {
            // Gives the runner the folder that holds this assembly's file.
            return System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        private void PasswordHider_OnError(object sender, string e)
        {
            // Skips WriteBroadcastLog, so password-hiding errors are recorded even when status
            // logging is off.
            _logManager?.WriteToAllLogs(LogLevel.Error.ToInt32(), $"password hiding error at Broadcast connection manager - {e}");
        }

        public void UpdateConfig(RabbitMQConnectionParams connectionParams)
        {
            if (_isDisposed) { return; }
            lock (_lockReceiver)
            {
                if (_isDisposed) { return; }
                var paramsHelper = _container.Resolve<IRabbitMQConnectionParamsHelper>();
                // Compares against the old parameters before they are overwritten. Only properties
                // marked for broadcast reconnect count.
                var reconnectRequired = paramsHelper.CheckIfBroadcastReconnectRequired(connectionParams, _rabbitMQConnectionParams);

                // The new parameters are kept even when no reconnect follows, so flags such as
                // DisableManSysHealthcheckRequests apply to the next request.
                _rabbitMQConnectionParams = connectionParams;
                // A missing receiver is recreated even when no marked property changed.
                if (reconnectRequired || _broadcastReceiver == null)
                {
                    WriteBroadcastLog(LogLevel.Debug, "Received new config, reconnect required");
                    ReCreateBroadcastReceiver();
                }
            }
        }

        public void Dispose()
        {
            if (_isDisposed) { return; }
            lock (_lockReceiver)
            {
                if (_isDisposed) { return; }
                // The closing log lines are written before _isDisposed is set, because
                // WriteBroadcastLog returns early once it is set.
                WriteBroadcastLog(LogLevel.Debug, "disposing Broadcast reciever");
                DisposeReceiver();
                WriteBroadcastLog(LogLevel.Debug, "disposed Broadcast reciever");
                _container = null;
                _rabbitMQConnectionParams = null;
                _isDisposed = true;
            }
        }

        /// <summary>
        /// Every caller already holds _lockReceiver. The handlers are removed before disconnecting,
        /// so no events reach ExecuteRequest during shutdown, and both the disconnect and the
        /// dispose block until they finish.
        /// </summary>
        private void DisposeReceiver()
        {
            if (_broadcastReceiver != null)
            {
                _broadcastReceiver.OnRequestReceived -= BrokerReceiver_RequestReceived;
                _broadcastReceiver.OnError -= OnBrokerError;
                _broadcastReceiver.OnInfo -= OnBrokerInfo;
                _broadcastReceiver?.DisconnectAsync().Wait();
                _broadcastReceiver?.DisposeAsync().AsTask().Wait();
                _broadcastReceiver = null;
            }
        }

        private void WriteBroadcastLog(LogLevel logLevel, string message, string methodName = null, string requestID = null, bool writeToAllLogs = false)
        {
            // This check must come first because Dispose sets the parameters to null.
            if (_isDisposed) { return; }
            // Without writeToAllLogs, a message goes only to the DB log and only when
            // IsStatusLogEnabled is on. Blank messages are dropped.
            if (!writeToAllLogs && !_rabbitMQConnectionParams.IsStatusLogEnabled) { return; }
            if (string.IsNullOrWhiteSpace(message)) { return; }

            methodName ??= ReflectionHelper.GetFullMethodName(2);
            if (writeToAllLogs)
            {
                _logManager?.WriteToAllLogs(logLevel.ToInt32(), "Broadcast - " + message, methodName, requestID);
            }
            else if (_rabbitMQConnectionParams.IsStatusLogEnabled)
            {
                _logManager?.WriteDBLog(logLevel.ToInt32(), "Broadcast - " + message, methodName, requestID);
            }
        }
    }
}
