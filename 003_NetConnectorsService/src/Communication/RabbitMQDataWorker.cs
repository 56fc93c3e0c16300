/*
 * Listens on a RabbitMQ data queue, hands each request to a separate runner process over a named
 * pipe, sends the runner's result back and acknowledges the message. Start, CheckConnection and
 * UpdateConfig all lead to ReCreateBrokerReceiver. Under _lockBrokerReceiver it tears down any
 * existing receiver, builds a new one from the current connection parameters and subscribes the
 * handlers. Each received message goes through ExecuteRequest: build the request parameters, log a
 * password-hidden copy, validate, launch the runner, await its reply, then Ack, or NAck when the
 * reply is missing or an exception occurs. Dispose uses the same lock and flag, so no receiver is
 * created after disposal.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using LogCmdlet.API.Interfaces;
using NetConnectors.Communication.Interfaces;
using NetConnectors.Helpers;
using NetConnectors.IPC.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RabbitMQOperator.Communication;
using RabbitMQOperator.Entities;
using RabbitMQOperator.Interfaces;
using SharedModels;
using static NetConnectors.Extensions.StringExtensions;
using NetConnectors.IPC;
using LogCmdlet.API.Enums;
using System.IO.Pipes;
using System.IO;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using IPCommunicator.Interfaces;
using IPCommunicator.Models;
using SharedModels.Enums;
using static SharedModels.Entities.RequestParams;
using System.Reflection;
using LogLevel = SharedModels.Enums.LogLevel;

namespace NetConnectors.Communication
{
    internal class RabbitMQDataWorker : IRabbitMQWorker, IDisposable
    {
        private bool _isDisposed = false;
        /// <summary>
        /// Every collaborator is resolved from this at the point of use. It is set to null on
        /// Dispose, after which the _isDisposed checks keep methods from reaching it.
        /// </summary>
        private IContainer _container;
        private IReceiver<ReceiveMessageArgs> _brokerReceiver;
        /// <summary>
        /// Replaced as a whole by UpdateConfig. ExecuteRequest reads it outside the lock, so a
        /// request sees either the old object or the new one.
        /// </summary>
        private RabbitMQConnectionParams _rabbitMQConnectionParams;
        private readonly ILogManager _logManager;
        /// <summary>
        /// Guards creation, teardown and config replacement of the receiver. Monitor locks are
        /// reentrant, so UpdateConfig can call ReCreateBrokerReceiver while it already holds this
        /// lock.
        /// </summary>
        private readonly object _lockBrokerReceiver = new object();

        public RabbitMQConnectionParams ConnectionParams => _rabbitMQConnectionParams;
        public RabbitMQDataWorker(IContainer container, RabbitMQConnectionParams rabbitMQConnectionParams)
        {
            if (container == null)
                throw new ArgumentNullException(nameof(container));
            else
                _container = container;

            if (rabbitMQConnectionParams == null)
                throw new ArgumentNullException(nameof(rabbitMQConnectionParams));
            else
                _rabbitMQConnectionParams = rabbitMQConnectionParams;

            _logManager = _container.Resolve<ILogManager>();
        }

        public bool IsDisposed => _isDisposed;
        public void Dispose()
        {
            // The flag is checked before and again after taking the lock, so concurrent callers
            // dispose only once.
            if (_isDisposed) return;

            lock (_lockBrokerReceiver)
            {
                if (_isDisposed) return;
                // dispose brocker listener
                _logManager?.WriteDBLog((int)LogLevel.Info, $"Disposing broker reciever");
                // This must run before _isDisposed is set, because DisposeBrokerReceiver returns
                // at once when the flag is up.
                DisposeBrokerReceiver();

                _logManager?.WriteDBLog((int)LogLevel.Info, $"Disposing broadcast reciever");

                _container = null;
                _isDisposed = true;

            }

        }

        public void Start()
        {
            ReCreateBrokerReceiver();
        }

        public void CheckConnection()
        {
            // When RabbitMQ is disabled this only logs. Otherwise it recreates the receiver when
            // it is missing or not open. The field is read here without the lock;
            // ReCreateBrokerReceiver takes the lock itself.
            if (_rabbitMQConnectionParams.IsRabbitMQEnabled)
            {
                // if DataReceiver doesn't exist OR client is offline (connection closed),
                // we should close previous connection (if exists) and create new.
                if (_brokerReceiver == null)
                {
                    if (_rabbitMQConnectionParams.IsStatusLogEnabled)
                        _logManager?.WriteDBLog(
                            (int)LogLevel.Info,
                            $"Data receiver is null while checking connection. Creating it back.",
                            ReflectionHelper.GetFullMethodName()
                            );
                    ReCreateBrokerReceiver();
                }
                else if (!_brokerReceiver.IsOpen)
                {
                    if (_rabbitMQConnectionParams.IsStatusLogEnabled)
                        _logManager?.WriteDBLog(
                            (int)LogLevel.Info,
                            $"Data receiver is not open while checking connection. Creating it back.",
                            ReflectionHelper.GetFullMethodName());
                    ReCreateBrokerReceiver();
                }
                else
                {
                    if(_rabbitMQConnectionParams.IsStatusLogEnabled)
                        _logManager?.WriteDBLog(
                            (int)LogLevel.Info,
                            $"Data receiver is already open. No action needed.");
                }
            }
            else
            {
                if (_rabbitMQConnectionParams.IsStatusLogEnabled)
                    _logManager?.WriteDBLog(
                        (int)LogLevel.Info,
                        $"Data connection is disabled in config file",
                        ReflectionHelper.GetFullMethodName());
            }
        }

        private void ReCreateBrokerReceiver()
        {
            // The check repeats inside the lock because Dispose may run between the two checks.
            if (_isDisposed) return;

            try
            {
                lock (_lockBrokerReceiver)
                {
                    if (_isDisposed) return;

                    if (_brokerReceiver != null)
                    {
                        _logManager?
                            .WriteDBLog((int)LogLevel.Info, $"Broker receiver is not null, disposing it first");
                        // The old receiver is unsubscribed and closed first, so the worker never
                        // holds two live receivers.
                        DisposeBrokerReceiver();
                    }

                    if (!_rabbitMQConnectionParams.IsRabbitMQEnabled)
                    {
                        _logManager?
                            .WriteDBLog((int)LogLevel.Debug, $"RabbitMQ is not enabled in config file. Skiping.");
                        // When this is reached the receiver is already null, so the call does
                        // nothing. The worker stays without a receiver, which later lets
                        // UpdateConfig create one because of its null check.
                        DisposeBrokerReceiver();
                        return;
                    }

                    IDataReceiverCreator creator = _container.Resolve<IDataReceiverCreator>();
                    _brokerReceiver = creator.Create(_rabbitMQConnectionParams);

                    _logManager?.WriteDBLog((int)LogLevel.Info, $"Subscribing on received brocker event");
                    // The handlers are attached before RunAsync, so the receiver is fully wired
                    // when it starts. DisposeBrokerReceiver detaches the same three handlers.
                    _brokerReceiver.OnRequestReceived += BrokerReceiver_RequestReceived;
                    _brokerReceiver.OnError += OnBrokerError;
                    _brokerReceiver.OnInfo += OnBrokerInfo;

                    // Blocks while holding the lock until the receiver has started, so Dispose,
                    // UpdateConfig and other recreations wait for it.
                    _brokerReceiver.RunAsync().Wait();
                    _logManager?.WriteDBLog((int)LogLevel.Debug, $"Subscribed on received brocker event");
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so Start and CheckConnection return
                // normally. A later CheckConnection tries again if the receiver is null or not
                // open.
                _logManager?.WriteToAllLogs((int)LogLevel.Fatal, $"RabbitMQ could not create brocker due to '{ex.ToString()}'");
            }
        }

        private void OnBrokerInfo(object sender, string e)
        {
            _logManager?
                .WriteDBLog((int)LogLevel.Debug, $"Broker info at '{sender?.ToString()}' - '{e}'");
        }

        private void OnBrokerError(object sender, string e)
        {
            _logManager?
                .WriteToAllLogs((int)LogLevel.Error, $"Broker error at '{sender?.ToString()}' - '{e}'");
        }

        /// <summary>
        /// This is an event handler and so is async void. ExecuteRequest wraps its main work in a
        /// try block, which keeps request failures from escaping here.
        /// </summary>
        private async void BrokerReceiver_RequestReceived(object sender, ReceiveMessageArgs e)
        {
            _logManager?.WriteDBLog((int)LogLevel.Info, $"Receive message, receiver type Broker ");
            await ExecuteRequest(e);

            if (string.Equals(Constants.Operations.Search, e.Operation))
            {
                // A full collection of all generations is forced only after search operations.
                // This comparison is ordinal and case-sensitive, unlike the case-insensitive one
                // inside ExecuteRequest.
                GC.Collect(GC.MaxGeneration);
                _logManager.WriteDBLog((int)LogLevel.Info, $"Call GC manualy after search operation");
            }
        }
        private async Task ExecuteRequest(ReceiveMessageArgs e)
        {
            var methodName = ReflectionHelper.GetFullMethodName();
            // In this case neither Ack nor NAck is sent, so the message stays unacknowledged on
            // the broker.
            if (_isDisposed)
            {
                _logManager?
                    .WriteDBLog((int)LogLevel.Warn,
                        $"Provisioning request was received, but disposed flag is up. " +
                        $"Connector refuses to handle this message and it will be returned to general queue.",
                        methodName
                    );
                return;
            }
            try
            {
                var requestParamCreator = _container.Resolve<NetConnectors.Communication.Interfaces.IRequestParamCreator>();
                // Runs all field mappers over the message body. Malformed JSON throws here and
                // ends in a NAck in the catch block.
                RequestParamsBuilder requestParamsBuilder = requestParamCreator.GetBuilder(e.Message);
                // The reply queue, type ID and correlation ID come from the broker message rather
                // than its body, so the reply can be routed back to the sender.
                SharedModels.Entities.RequestParams requestParams = requestParamsBuilder
                    .SetQueueName(e.ReplyToUrl)
                    .SetTypeID(e.TypeId)
                    .SetCorrelationID(e.CorrelationId)
                    .Build();
                string requestGUID = requestParams.RequestId;

                _logManager.WriteDBLog((int)LogLevel.Debug, $"Received DATA request: " +
                    $"Openration {e.Operation}, " +
                    $"Assigned requestGUID is '{requestGUID}', " +
                    $"ReplyToUrl = {e.ReplyToUrl ?? String.Empty}", methodName, requestGUID);

                using (var passwordHider = _container.Resolve<LogCmdlet.API.Interfaces.IJSONHidePassword>())
                {
                    // The error handler is detached again before the hider is disposed. Only the
                    // masked copy of the message is logged.
                    passwordHider.OnError += PasswordHider_OnError;
                    var hiddenPasswordRequest = passwordHider.HidePassword(e.Message, Formatting.None, PasswordBehavior.DoNotPassword);
                    _logManager?.WriteDBLog((int)LogLevel.Debug, hiddenPasswordRequest, methodName, requestGUID);
                    passwordHider.OnError -= PasswordHider_OnError;
                }

                string error;

                // A failed validation is answered, not rejected. An error result goes to the reply
                // queue and the message is acknowledged, so the broker does not redeliver it.
                if (!requestParamCreator.ValidateRequest(e.Message, out error))
                {
                    _logManager?.WriteDBLog((int)LogLevel.Error, $"Invalid LorneTix request: {error}", requestGUID: requestGUID);
                    PowerShellExecutionResult invalidRequestResponse = new PowerShellExecutionResult();
                    invalidRequestResponse.ErrorMessages.Add(error);

                    var responseSender = _container.Resolve<IResponseSender>();
                    responseSender.LogResponse = true;

                    using (var sender = _container.Resolve<IRabbitMQDataSenderCreator>().CreateSender(_rabbitMQConnectionParams, _logManager))
                    {
                        responseSender.Send(
                            invalidRequestResponse,
                            requestParams,
                            e.Operation,
                            sender).Wait();
                    }
                    e.Ack();

                    _logManager?.WriteDBLog((int)LogLevel.Info, "Sending ACK signal", requestGUID: requestGUID);
                    return;
                }
                string operation = e.Operation;

                var executingDirectory = GetExecutingDirectoryName();


                // Pipe creating
                var pipesHelper = _container.Resolve<IPipeHelper>();
                // Each request gets its own pipe name, which is used both on the runner's command
                // line and by the pipe client below.
                string pipeName = pipesHelper.CreatePipeName();

                // Process creating
                string args =
                    $"{pipeName} {_rabbitMQConnectionParams.LogLevel} {_rabbitMQConnectionParams.ConnectorName.ToConsoleString()} {_rabbitMQConnectionParams.ExecutionTimeoutMin} {_rabbitMQConnectionParams.LogSize} {executingDirectory.ToConsoleString()} {requestGUID} {operation.ToConsoleString()}";


                // The header is serialized to JSON in MessageInfo.Header and travels over the pipe
                // next to the raw message. It carries the settings and the built request
                // parameters.
                IPHeaderParams iPHeaderParams = new IPHeaderParams()
                {

                    ConnectorOperation = operation,
                    MinLogLevel = _rabbitMQConnectionParams.LogLevel,
                    RequestID = requestGUID,
                    ConnectorName = _rabbitMQConnectionParams.ConnectorName,
                    SaveSimulationRequest = _rabbitMQConnectionParams.IsSaveRequestEnabled,
                    BatchSize = (int)_rabbitMQConnectionParams.SearchResponseBatchSize,
                    RequestParams = requestParams,
                    IsStatusLogEnabled = _rabbitMQConnectionParams.IsStatusLogEnabled,
                    SecureStringAttributes = _rabbitMQConnectionParams.SecureStringAttributes,


                };

                _logManager?.WriteDBLog(
                    (int)LogLevel.Info,
                    $"Prepared iPHeader to pass to Request runner '{iPHeaderParams}'",
                    methodName,
                    requestGUID
                    );

                MessageInfo iPCMessageInfo = new MessageInfo()
                {
                    Data = e.Message,
                    Header = JsonConvert.SerializeObject(iPHeaderParams),
                };

                using (var processProxy = _container.Resolve<IProcessProxy>())
                {
                    _logManager?.WriteDBLog((int)LogLevel.Info, $"Starting request runner by path = {_rabbitMQConnectionParams.RequestRunnerPath}, with args={args}", requestGUID: requestGUID);
                    // The runner is started before the pipe request is sent. The process proxy is
                    // disposed when this using block ends.
                    processProxy.Start(args, _rabbitMQConnectionParams.RequestRunnerPath);

                    var pipesClient = _container.Resolve<IPipesClient>();

                    // ExecutionTimeoutMin is in minutes; for example, 5 gives a 300-second wait,
                    // which the next log line shows as TotalSeconds.
                    TimeSpan timeout = TimeSpan.FromMinutes(_rabbitMQConnectionParams.ExecutionTimeoutMin);

                    _logManager?.WriteDBLog((int)LogLevel.Info, $"Starting request runner (awaiting max: '{timeout.TotalSeconds} sec.')", requestGUID: requestGUID);
                    var runnerResponse = await pipesClient.RequestProcessing(iPCMessageInfo, timeout, pipeName);


                    // Only a non-null reply is deserialized and sent back. Otherwise the message
                    // is NAcked and no reply is sent.
                    if (runnerResponse != null)
                    {
                        SharedModels.PowerShellExecutionResult res = JsonConvert.DeserializeObject
                        <SharedModels.PowerShellExecutionResult>(runnerResponse.Data);

                        var responseSender = _container.Resolve<IResponseSender>();
                        responseSender.LogResponse = true;
                        // Response logging is on by default. Only search responses, matched
                        // case-insensitively, follow LogSearchResponses instead.
                        if (string.Equals(iPHeaderParams.ConnectorOperation, Constants.Operations.Search, StringComparison.OrdinalIgnoreCase))
                        {
                            responseSender.LogResponse = _rabbitMQConnectionParams.LogSearchResponses;
                        }
                        using (var sender = _container.Resolve<IRabbitMQDataSenderCreator>().CreateSender(_rabbitMQConnectionParams, _logManager))
                        {
                            // The send is waited on synchronously, so the Ack below is issued only
                            // after the reply has gone out.
                            responseSender.Send(res, requestParams, e.Operation, sender).Wait();
                        }
                        e.Ack();
                        _logManager?.WriteDBLog((int)LogLevel.Debug, "Sending ACK signal", requestGUID: requestGUID);

                    }
                    else
                    {
                        e.NAck();
                        _logManager?.WriteToAllLogs((int)LogLevel.Fatal, $"runnerResponse was null at pipesClient.RequestProcessing. Sending NAck. Request runner crashed or operation timeout was reached.");
                    }

                }

            }
            catch (Exception ex)
            {
                // The NAck itself can throw, so it has its own try block and its failure is logged
                // only at debug level.
                try
                {
                    _logManager?
                            .WriteToAllLogs((int)LogLevel.Fatal, $"Sending NAck. Exception while handling LorneTix request {ex}");
                    e.NAck();
                }
                catch (Exception nackEx)
                {
                    _logManager?.WriteDBLog((int)LogLevel.Debug, $"Cannot send NAck. Most probably connection is already closed and NACk was sent automatically. Inner exception is '{nackEx}'");
                }

            }
        }
        /// <summary>
        /// Directory of this assembly's file, passed to the runner as a command-line argument.
        /// </summary>
        private string GetExecutingDirectoryName()
        {
            var assemblyLocation = Assembly.GetExecutingAssembly().Location;

            return Path.GetDirectoryName(assemblyLocation);
        }

        private void PasswordHider_OnError(object sender, string e)
        {
            _logManager?.WriteToAllLogs((int)LogLevel.Error, $"Password hiding error - {e}");
        }

        private void DisposeBrokerReceiver()
        {
            // Callers hold _lockBrokerReceiver. The flag check makes this a no-op once Dispose has
            // finished.
            if (_isDisposed) return;

            if (_brokerReceiver != null)
            {
                // Handlers are detached before disconnecting, so the worker stops handling this
                // receiver's events before it shuts down.
                _brokerReceiver.OnRequestReceived -= BrokerReceiver_RequestReceived;
                _brokerReceiver.OnError -= OnBrokerError;
                _brokerReceiver.OnInfo -= OnBrokerInfo;
                _brokerReceiver?.DisconnectAsync().Wait();
                _brokerReceiver?.DisposeAsync().AsTask().Wait();
                // Clearing the field lets CheckConnection and UpdateConfig see that a new receiver
                // is needed.
                _brokerReceiver = null;
            }

        }

        public void UpdateConfig(RabbitMQConnectionParams connectionParams)
        {
            if (_isDisposed) return;

            lock (_lockBrokerReceiver)
            {
                if (_isDisposed) return;

                // The comparison needs the old parameters, so it runs before the field is
                // overwritten.
                var isReconnectNeeded = _container
                    .Resolve<IRabbitMQConnectionParamsHelper>()
                    .CheckIfBrokerReconnectRequired(connectionParams, _rabbitMQConnectionParams);

                // The new parameters are always stored, even when no reconnect follows, so later
                // requests read them.
                _rabbitMQConnectionParams = connectionParams;

                // If connection must be restarted
                if (isReconnectNeeded || _brokerReceiver == null)
                {
                    _logManager?.WriteDBLog((int)LogLevel.Info, $"Received new config, reconnect required");
                    ReCreateBrokerReceiver();
                }
            }
        }
    }
}
