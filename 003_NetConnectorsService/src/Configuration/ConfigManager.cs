/*
 * Turns the service's configuration into a list of ConnectionConfig objects, one per configured
 * RabbitMQ queue, and tells listeners when settings change at runtime. The constructor resolves
 * the configurator from the Autofac container, and Init subscribes to property changes. Almost
 * every change ends in NotifyOnConfigChanged, which rebuilds the whole list through
 * GetConnectionConfigs and raises OnConfigChanged with it. Configuration-library error and debug
 * messages go to a logger resolved per call from a fresh lifetime scope. After ManualDispose or
 * Dispose, the _isDisposed flag stops the handlers and GetConnectionConfigs from doing work.
 */
using System;
using System.Collections.Generic;
using Autofac;
using ConfigManager;
using ConfigManager.ConfigEntities;
using ConfigManager.Entites;
using NetConnectors.Helpers;
using NetConnectors.Interfaces;
using SharedModels.Enums;

namespace NetConnectors.Configuration
{
    internal class ConfigManager : IConfigManager
    {
        /// <summary>
        /// Set once by ManualDispose. It is checked first by every handler that uses the container
        /// and by GetConnectionConfigs, because _container and _configInstance are both nulled on
        /// dispose.
        /// </summary>
        private bool _isDisposed;
        private IContainer _container;

        /// <summary>
        /// Source of all settings read here. Its Config holds the global values that each queue
        /// entry may override.
        /// </summary>
        private Configurator<ConfigInstance> _configInstance;

        #region Public events and methods

        /// <summary>
        /// Subscribers always receive the complete rebuilt list, not just the setting that changed,
        /// so each event carries the full current state.
        /// </summary>
        public event EventHandler<ConfigChangedArgs> OnConfigChanged;

        #endregion

        /// <summary>
        /// The configurator must be registered in the container for this to resolve. Init then
        /// wires the handlers, so events can fire as soon as construction ends.
        /// </summary>
        public ConfigManager(IContainer container)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
            _configInstance = _container.Resolve<Configurator<ConfigInstance>>();

            Init();
        }

        /// <summary>
        /// Repeat calls return early. Only the debug and error handlers are detached here; the
        /// property-change subscriptions from Init stay, and their handlers rely on the _isDisposed
        /// check instead.
        /// </summary>
        public void ManualDispose()
        {
            if (_isDisposed)
            {
                return;
            }

            _configInstance.OnDebugLog -= Config_OnDebugLog;
            _configInstance.OnConfigError -= Config_OnConfigError;
            _container = null;
            _configInstance = null;
            _isDisposed = true;
        }

        /// <summary>
        /// Builds a fresh list on every call. It returns an empty list when disposed or when no
        /// queues are configured.
        /// </summary>
        public IEnumerable<ConnectionConfig> GetConnectionConfigs()
        {
            var configEntities = new List<ConnectionConfig>();

            if (_isDisposed)
            {
                return configEntities;
            }

            var queueConfigs = _configInstance.Config.RabbitMQQueues;

            if (queueConfigs == null || queueConfigs.Count == 0)
            {
                // The scope exists only to resolve a logger and is disposed on return.
                using (var scope = _container.BeginLifetimeScope())
                {
                    LogHelper.GetLogger(scope)
                        ?.WriteToAllLogs(LogLevel.Warning.ToInt32(),
                            "RabbitMQ queues are not configured. Returning empty connection configs.");
                    
                    return configEntities;
                }
            }

            // A queue whose settings fail to build is logged and skipped, so the list can be
            // shorter than the queue collection.
            foreach (var queue in queueConfigs)
            {
                try
                {
                    // Each value takes the queue's own setting when present and otherwise the
                    // global one. For example, a queue without RabbitMQHost uses
                    // Config.RabbitMQHost, while a queue that sets its own port overrides
                    // Config.RabbitMQPort.
                    var host = queue.GetStringValue("RabbitMQHost") ?? _configInstance.Config.RabbitMQHost;
                    var login = queue.GetStringValue("RabbitMQUsername") ?? _configInstance.Config.RabbitMQUsername;
                    var password = queue.GetStringValue("RabbitMQPassword") ?? _configInstance.Config.RabbitMQPassword;
                    var port = queue.GetIntValue("RabbitMQPort") ?? _configInstance.Config.RabbitMQPort;
                    var vHost = queue.GetStringValue("RabbitMQVhost") ?? _configInstance.Config.RabbitMQVhost;
                    var isTLSEnabled = queue.GetBoolValue("IsTLSEnabled") ?? _configInstance.Config.IsTLSEnabled;
                    var isRabbitMQEnabled =
                        queue.GetBoolValue("IsRabbitMQEnabled") ?? _configInstance.Config.IsRabbitMQEnabled;
                    var isSaveRequestEnabled = queue.GetBoolValue("IsSaveRequestEnabled") ??
                                               _configInstance.Config.IsSaveRequestEnabled;
                    var logSearchResponses = queue.GetBoolValue("LogSearchResponses") ??
                                             _configInstance.Config.LogSearchResponses;
                    // These three have no global fallback and stay null when the queue omits them.
                    var receiveQueueName = queue.GetStringValue("RabbitMQReceiveQueue");
                    var responseQueueName = queue.GetStringValue("RabbitMQResponseQueue");
                    var queueType = queue.GetStringValue("QueueType");
                    // A queue without Concurrency gets a single consumer; there is no global
                    // setting for it.
                    var consumerConcurrency = queue.GetIntValue("Concurrency") ?? 1;
                    var flushTimeout = queue.GetIntValue("FlushTimer") ?? _configInstance.Config.FlushTimer;
                    var isStatusLogEnabled = queue.GetBoolValue("IsStatusLogEnabled") ?? _configInstance.Config.IsStatusLogEnabled;
                    var logLevel = queue.GetIntValue("LogLevel") ?? _configInstance.Config.LogLevel;
                    var connectorName = queue.GetStringValue("ConnectorName") ?? _configInstance.Config.ConnectorName;
                    var executionTimeout = queue.GetIntValue("ExecutionTimeoutMin") ?? _configInstance.Config.ExecutionTimeoutMin;
                    // Log size is read only from the global config; queues cannot override it.
                    var fileLogSize = _configInstance.Config.LogSize;
                    // The queue value is cast to uint? so that both sides of ?? share a type with
                    // the uint global setting.
                    var searchResponseBatchSize = (uint?)queue.GetIntValue("SearchResponseBatchSize") ??
                                                  _configInstance.Config.SearchResponseBatchSize;
                    var runnerPath = queue.GetStringValue("RequestRunnerPath") ?? _configInstance.Config.RequestRunnerPath;
                    var disableHealthcheck = queue.GetBoolValue("DisableManSysHealthcheckRequests") ?? _configInstance.Config.DisableManSysHealthcheckRequests;
                    // Secure string attributes likewise come only from the global config.
                    var securedAttributes = _configInstance.Config.SecureStringAttributes;

                    // Port, concurrency and flush timeout are int here and are narrowed to ushort.
                    // In the default unchecked context an out-of-range value such as 70000 wraps
                    // to 4464, while a checked build would throw into the catch below.
                    var configEntity = new ConnectionConfig(host, login, password,
                        (ushort)port, vHost, isTLSEnabled, isRabbitMQEnabled, isSaveRequestEnabled,
                        logSearchResponses, receiveQueueName, responseQueueName, queueType, (ushort)consumerConcurrency,
                        (ushort)flushTimeout, isStatusLogEnabled, 
                        logLevel, connectorName, executionTimeout, fileLogSize, searchResponseBatchSize, runnerPath, disableHealthcheck, securedAttributes);

                    configEntities.Add(configEntity);
                }
                catch (Exception e)
                {
                    // The log entry carries only the exception, not which queue failed.
                    using (var scope = _container.BeginLifetimeScope())
                    {
                        LogHelper.GetLogger(scope)
                            ?.WriteToAllLogs(LogLevel.Error.ToInt32(),
                                $"Error while building connection config for queue': {e}");
                    }
                }
            }


            return configEntities;
        }

        #region Private methods

        /// <summary>
        /// The debug-log handler is attached only if the level is Debug at startup; later level
        /// changes are handled by LogLevelChanged. The error handler is always attached, and the
        /// remaining subscriptions feed NotifyOnConfigChanged.
        /// </summary>
        private void Init()
        {
            if (_configInstance.Config.LogLevel == LogLevel.Debug.ToInt32())
            {
                _configInstance.OnDebugLog += Config_OnDebugLog;
            }

            _configInstance.OnConfigError += Config_OnConfigError;

            _configInstance.OnPropertyChanged<int>(prop => prop.LogLevel)
                .Subscribe(LogLevelChanged);

            _configInstance.OnPropertyChanged<bool>(prop => prop.IsRabbitMQEnabled)
                .Subscribe(IsRabbitMQEnabledChanged);

            _configInstance.OnPropertyChanged<string>(prop => prop.RabbitMQHost)
                .Subscribe(RabbitMQParamChanged);

            _configInstance.OnPropertyChanged<string>(prop => prop.RabbitMQPassword)
                .Subscribe(RabbitMQParamChanged);

            _configInstance.OnPropertyChanged<ushort>(prop => prop.RabbitMQPort)
                .Subscribe(RabbitMQPortChanged);
            _configInstance.OnPropertyChanged<string>(prop => prop.RabbitMQUsername)
                .Subscribe(RabbitMQParamChanged);
            _configInstance.OnPropertyChanged<string>(prop => prop.RabbitMQVhost)
                .Subscribe(RabbitMQParamChanged);
            _configInstance.OnPropertyChanged<bool>(prop => prop.IsTLSEnabled)
                .Subscribe(RabbitMQTLSChanged);

            // Any change to the queue collection rebuilds every connection config.
            _configInstance.OnPropertyChanged<ConfigCollection<RabbitMQQueue>>(prop => prop.RabbitMQQueues)
                .Subscribe(OnQueueChanged);
            _configInstance.OnPropertyChanged<int>(prop => prop.FlushTimer)
                .Subscribe(OnFlushTimerChanged);
            _configInstance.OnPropertyChanged<bool>(prop => prop.IsSaveRequestEnabled)
                .Subscribe(OnSaveRequestEnabledChanged);
            _configInstance.OnPropertyChanged<bool>(prop => prop.LogSearchResponses)
                .Subscribe(OnLogSearchResponsesChanged);
            _configInstance.OnPropertyChanged<bool>(prop => prop.IsStatusLogEnabled)
                .Subscribe(OnIsStatusLogEnabledChanged);
            _configInstance.OnPropertyChanged<string>(prop => prop.ConnectorName)
                .Subscribe(OnConnectorNameChanged);
            _configInstance.OnPropertyChanged<ushort>(prop => prop.ExecutionTimeoutMin)
                .Subscribe(OnExecutionTimeoutMinChanged);
            _configInstance.OnPropertyChanged<int>(prop => prop.LogSize)
                .Subscribe(OnLogSizeChanged);
            _configInstance.OnPropertyChanged<uint>(prop => prop.SearchResponseBatchSize)
                .Subscribe(OnSearchResponseBatchSizeChanged);
            _configInstance.OnPropertyChanged<string>(prop => prop.RequestRunnerPath)
                .Subscribe(OnRequestRunnerPathChanged);

            _configInstance.OnPropertyChanged<bool>(prop => prop.DisableManSysHealthcheckRequests)
                .Subscribe(OnDisableManSysHealthcheckRequestsChanged);
            _configInstance.OnPropertyChanged<List<string>>(prop => prop.SecureStringAttributes)
                .Subscribe(OnSecureStringAttributesChanged);
        }

        /// <summary>
        /// This handler and the similar ones below ignore their argument, because
        /// NotifyOnConfigChanged rereads all settings from the configurator.
        /// </summary>
        private void OnSecureStringAttributesChanged(List<string> list)
        {
            NotifyOnConfigChanged();
        }

        private void OnDisableManSysHealthcheckRequestsChanged(bool obj)
        {
            NotifyOnConfigChanged();
        }

        private void OnRequestRunnerPathChanged(string obj)
        {
            NotifyOnConfigChanged();
        }

        private void OnSearchResponseBatchSizeChanged(uint obj)
        {
            NotifyOnConfigChanged();
        }

        private void OnLogSizeChanged(int obj)
        {
            NotifyOnConfigChanged();
        }

        private void OnExecutionTimeoutMinChanged(ushort obj)
        {
            NotifyOnConfigChanged();
        }

        private void OnConnectorNameChanged(string obj)
        {
            NotifyOnConfigChanged();
        }

        private void OnIsStatusLogEnabledChanged(bool obj)
        {
            NotifyOnConfigChanged();
        }

        private void OnLogSearchResponsesChanged(bool obj)
        {
            NotifyOnConfigChanged();
        }

        private void OnSaveRequestEnabledChanged(bool obj)
        {
            NotifyOnConfigChanged();
        }

        private void OnFlushTimerChanged(int obj)
        {
            NotifyOnConfigChanged();
        }

        /// <summary>
        /// Forwards configuration-library errors to all logs with the reporting source name. It
        /// does nothing after dispose.
        /// </summary>
        private void Config_OnConfigError(object sender, LogRecordEntity recordEntity)
        {
            if (_isDisposed)
            {
                return;
            }

            using (var scope = _container.BeginLifetimeScope())
            {
                var logManager = LogHelper.GetLogger(scope);
                logManager?.WriteToAllLogs(LogLevel.Error.ToInt32(),
                    $"Config handler error: '{recordEntity.Message}'. Exception - '{recordEntity.Exception}'",
                    recordEntity.SourceName);
            }
        }

        private void OnQueueChanged(ConfigCollection<RabbitMQQueue> obj)
        {
            NotifyOnConfigChanged();
        }

        private void RabbitMQTLSChanged(bool obj)
        {
            NotifyOnConfigChanged();
        }

        private void RabbitMQPortChanged(ushort obj)
        {
            NotifyOnConfigChanged();
        }

        private void RabbitMQParamChanged(string obj)
        {
            NotifyOnConfigChanged();
        }

        private void IsRabbitMQEnabledChanged(bool isEnabled)
        {
            NotifyOnConfigChanged();
        }

        /// <summary>
        /// Keeps the debug-log subscription in step with the level, then notifies listeners.
        /// Example: starting at Info leaves no debug handler. Switching to Debug while the logger
        /// still reports a non-debug level attaches it. Switching back to Info detaches it.
        /// </summary>
        private void LogLevelChanged(int newLogLevel)
        {
            if (_isDisposed)
            {
                return;
            }

            using (var scope = _container.BeginLifetimeScope())
            using (var logManager = LogHelper.GetLogger(scope))
            {
                try
                {
                    logManager?.WriteDBLog(LogLevel.Debug.ToInt32(),
                        $"Entered LogLevelChanged with new value '{newLogLevel}'.");
                    if (newLogLevel != LogLevel.Debug.ToInt32())
                    {
                        _configInstance.OnDebugLog -= Config_OnDebugLog;
                        logManager?.WriteDBLog(LogLevel.Debug.ToInt32(),
                            "Unsubscribed service from OnDebugLog.");
                    }
                    else if (newLogLevel == LogLevel.Debug.ToInt32() &&
                             logManager.GetLogLevel() != LogLevel.Debug.ToInt32())
                    {
                        logManager?.WriteDBLog(LogLevel.Info.ToInt32(),
                            $"As cur log level is '{logManager.GetLogLevel()}' and new level is '{newLogLevel}' (debug) - let's subscribe to log manager debug events");
                        _configInstance.OnDebugLog += Config_OnDebugLog;
                    }

                    // Listeners are notified on every level change. An exception thrown by them
                    // lands in the catch below and is logged, not rethrown.
                    NotifyOnConfigChanged();
                }
                catch (Exception e)
                {
                    logManager?.WriteToAllLogs(LogLevel.Error.ToInt32(),
                        $"Error while setting log level - '{e}'");
                }

                logManager?.WriteDBLog(LogLevel.Info.ToInt32(),
                    $"Log level is set to '{newLogLevel}' - exiting LogLevelChanged");
            }
        }

        /// <summary>
        /// Debug messages from the configurator go only to the database log, not to every log.
        /// </summary>
        private void Config_OnDebugLog(object sender, LogRecordEntity recordEntity)
        {
            if (_isDisposed)
            {
                return;
            }

            using (var scope = _container.BeginLifetimeScope())
            {
                var logManager = LogHelper.GetLogger(scope);
                logManager?.WriteDBLog(LogLevel.Debug.ToInt32(), "Config debug log: '" + recordEntity.Message + "'",
                    recordEntity.SourceName);
            }
        }

        /// <summary>
        /// There is no diffing: each call rebuilds all connection configs from current settings, so
        /// two quick changes raise two full events.
        /// </summary>
        private void NotifyOnConfigChanged()
        {
            if (_isDisposed)
            {
                return;
            }

            var args = new ConfigChangedArgs(GetConnectionConfigs());

            OnConfigChanged?.Invoke(this, args);
        }

        #endregion

        /// <summary>
        /// Disposing through the interface has the same effect as ManualDispose.
        /// </summary>
        public void Dispose()
        {
            ManualDispose();
        }
    }
}
