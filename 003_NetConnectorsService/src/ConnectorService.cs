using LogCmdlet.API;
using LogCmdlet.API.Interfaces;
using NetConnectors.Communication.Interfaces;
using NetConnectors.Configuration;
using NetConnectors.Helpers;
using NetConnectors.Interfaces;
using SharedModels.Enums;
using System;
using System.Threading;
using CryptCmdlet.Workers;
using RabbitMQOperator.Interfaces;
using RabbitMQOperator.Entities;
using SharedModels;
using Autofac;

namespace NetConnectors
{
    using System;
    using System.ServiceProcess;
    using System.Timers;
    using ConfigManager;
    using LogCmdlet;
    using global::NetConnectors.Communication;
    using ITimer = Interfaces.ITimer;

    /// <summary>
    /// Windows service that hosts the RabbitMQ connections. OnStart builds the container, loads
    /// config and starts the check timer. OnStop, the Disposed event and the finalizer all funnel
    /// into DisposeService, which tears down only once.
    /// </summary>
    public class ConnectorService : ServiceBase
    {
        /// <summary>
        /// Set at the very start of teardown. The timer and config-change handlers check it first,
        /// so a late tick or event after stop returns before touching the released container.
        /// </summary>
        private bool _isDisposed;
        internal IContainer    _container;
        private Configurator<ConfigInstance> _config;
        private ITimer                       _connectionCheckTimer;
        private readonly DateTime            _connectorStartTime;
        private System.ComponentModel.IContainer components;

        #region Public methods

        public ConnectorService()
        {
            InitializeComponent();
            _connectorStartTime = DateTime.Now;
            // Teardown also runs when the service is disposed without OnStop being called.
            this.Disposed += new EventHandler(ConnectorService_Disposed);
        }

        private void ConnectorService_Disposed(object sender, EventArgs e)
        {
            DisposeService();
            // Removing works with a fresh delegate because delegates compare by target and method.
            this.Disposed -= new EventHandler(ConnectorService_Disposed);
        }

        /// <summary>
        /// Called to run connector module if user ran it as console application
        /// </summary>
        /// <param name="args">Arguments to be passed into service</param>
        public void RunAsConsole(string[] args = null)
        {
            // Calling Onstart to simulate service start
            OnStart(args);

            // Giving user operation hints
            Console.WriteLine("Press any key to exit...");
            // Blocks until a full line is entered, and only then does OnStop run.
            Console.ReadLine();

            // Calling OnStop to simulate service end
            OnStop();
        }

        /// <summary>
        /// Steps to be taken to start a service
        /// Create access to Autofac container and resolve instances
        /// </summary>
        /// <param name="args">Start arguments</param>
        protected override void OnStart(string[] args)
        {
            // Initializing autofac container
            _container = AutofacContainerBuilder.BuildContainer();

            // Beginning life time scope, so current request can access instances freely
            using (var scope = _container.BeginLifetimeScope())
            {
                // Initializing logger
                ILogManager logger = LogHelper.GetLogger(scope);

                // GetLogger may return null, so every write in this class is null-guarded.
                logger?.WriteDBLog(LogLevel.Info.ToInt32(), "Starting service");

                if (logger != null)
                {
                    logger.WriteDBLog(LogLevel.Info.ToInt32(), $"Config path = '{Constants.ConfigPath}'");
                }

                // Config and connections must exist before the first tick. The tick handler reads
                // _config.Config and only rebuilds it when it is null.
                CreateConfigManager();
                _connectionCheckTimer = _container.Resolve<ITimer>();
                // Subscribed before Start so no tick fires without a handler.
                _connectionCheckTimer.Tick += _connectionCheckTimer_Elapsed;
                _connectionCheckTimer.Start();
            }
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Creates config manager
        /// and calls dependent initializations
        /// </summary>
        private void CreateConfigManager()
        {
            // Beginning life time scope, so current request can access instances freely
            using (var scope = _container.BeginLifetimeScope())
            {
                ILogManager logger = LogHelper.GetLogger(scope);

                // Initializing configuration manager and receiving managed objects
                _config = _container.Resolve<Configurator<ConfigInstance>>();

                // Updating RabbitMQ Manager.
                UpdateRabbitMQManager();
            }
        }

        /// <summary>
        /// Updates connection manager due to new data, or first initialization
        /// </summary>
        private void UpdateRabbitMQManager()
        {
            // Config changes can arrive after stop; the container may already be gone.
            if (_isDisposed)
            {
                return;
            }

            // Beginning life time scope, so current request can access instances freely
            using (var scope = _container.BeginLifetimeScope())
            {
                var configManager = scope.Resolve<IConfigManager>();
                var connectionConfigs = configManager.GetConnectionConfigs();

                // Remove-then-add keeps exactly one subscription, since this method runs again on
                // every config change and on each config rebuild.
                configManager.OnConfigChanged -= OnConnectionsConfigChanged;
                configManager.OnConfigChanged += OnConnectionsConfigChanged;

                var connectionsParamsBuilder = scope.Resolve<IRabbitMQConnectionParamsBuilder>();
                connectionsParamsBuilder.SetQueueConnectionsConfig(connectionConfigs);

                var connectionParams = connectionsParamsBuilder.Build();

                // Updating manager connections against parameters
                var connectionsManager = scope.Resolve<IRabbitMQManager>();
                // The whole connection set is rebuilt from the freshly read configs, not patched.
                connectionsManager.UpdateConnections(connectionParams);
            }
        }

        /// <summary>
        /// Initializes service components
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "LorneTix Connector Service";
        }
        #endregion

        #region Event handlers
        private void OnConnectionsConfigChanged(object sender, ConfigChangedArgs e)
        {
            if (_isDisposed)
            {
                return;
            }

            // Beginning life time scope, so current request can access instances freely
            using (var scope = _container.BeginLifetimeScope())
            {
                var connectionsManager = scope.Resolve<IRabbitMQManager>();
                ILogManager logger = LogHelper.GetLogger(scope);

                logger?.WriteDBLog(LogLevel.Debug.ToInt32(), "One of RabbitMQ params changed. Re-creating connections.");
                // Re-reads all connection configs in its own scope instead of using the event
                // arguments.
                UpdateRabbitMQManager();
            }
        }

        /// <summary>
        /// Event handler for connection check
        /// </summary>
        /// <param name="sender">Timer object</param>
        /// <param name="e">Event arguments</param>
        private void _connectionCheckTimer_Elapsed(object sender, EventArgs e)
        {
            if (_isDisposed)
            {
                return;
            }

            // Beginning life time scope, so current request can access instances freely
            using (var scope = _container.BeginLifetimeScope())
            {
                // Configuring logger provider due to persistent type
                using (var logger = LogHelper.GetLogger(scope))
                {
                    try
                    {
                        // Paused while the check runs so slow checks cannot overlap. The finally
                        // block restarts it even after an exception.
                        _connectionCheckTimer.Stop();

                        // Rebuilds config and connections if config is missing, then continues
                        // with this check.
                        if (_config == null)
                        {
                            logger?.WriteDBLog(LogLevel.Warn.ToInt32(),
                                "Config manager is null at timer check. Creating it back.");
                            CreateConfigManager();
                            logger?.WriteDBLog(LogLevel.Debug.ToInt32(), "Exiting CreateConfigManager at timer.");
                        }

                        // Measured in local time from construction of the service object, not from
                        // OnStart.
                        var connectorUptime = DateTime.Now - _connectorStartTime;

                        if (_config.Config.IsStatusLogEnabled)
                        {
                            logger?.WriteDBLog(LogLevel.Debug.ToInt32(),
                                $"Checking connection statuses. " +
                                $"Connector uptime {connectorUptime.Days} d. " +
                                $"{connectorUptime.Hours} h. " +
                                $"{connectorUptime.Minutes} m. " +
                                $"{connectorUptime.Seconds} s.");
                        }
                        var connectionManager = scope.Resolve<IRabbitMQManager>();

                        connectionManager.CheckConnection();
                    }
                    catch (Exception exc)
                    {
                        // Errors are logged and swallowed, so one failed check does not end the
                        // periodic checks.
                        logger?.WriteToAllLogs(LogLevel.Error.ToInt32(),
                            $"Error while checking/opening connection - '{exc}'");
                    }
                    finally
                    {
                        _connectionCheckTimer.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Logger for information, generated by broker connector
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Message</param>
        private void OnBrokerInfo(object sender, string e)
        {
            // Beginning life time scope, so current request can access instances freely
            using (var scope = _container.BeginLifetimeScope())
            {
                // Initializing logger
                ILogManager logger = LogHelper.GetLogger(scope);
                if (logger == null)
                {
                    return;
                }

                logger.WriteDBLog(LogLevel.Info.ToInt32(), $"Broker info at '{sender}' - '{e}'");
            }
        }

        /// <summary>
        /// Logger for errors, generated by broker connector
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Message</param>
        private void OnBrokerError(object sender, string e)
        {
            // Beginning life time scope, so current request can access instances freely
            using (var scope = _container.BeginLifetimeScope())
            {
                // Initializing logger
                ILogManager logger = LogHelper.GetLogger(scope);
                if (logger == null)
                {
                    return;
                }

                logger.WriteToAllLogs(LogLevel.Fatal.ToInt32(), $"Broker error at '{sender}' - '{e}'");
            }
        }
        #endregion

        #region Stop methods
        /// <summary>
        /// Disposes all object instances and waits until all requests done
        /// </summary>
        protected override void OnStop()
        {
            DisposeService();
        }

        ~ConnectorService()
        {
            DisposeService();
        }

        /// <summary>
        /// Disposes service instance
        /// </summary>
        private void DisposeService()
        {
            // If not yet disposed
            if (!_isDisposed)
            {
                // Marking it disposed
                _isDisposed = true;

                // Container is built - and it should be present
                if (_container == null)
                {
                    return;
                }

                // Beginning life time scope, so current request can access instances freely
                using (var scope = _container.BeginLifetimeScope())
                {
                    ILogManager logger = LogHelper.GetLogger(scope);

                    // The flag is always true here because it was set above.
                    logger?.WriteToAllLogs(
                        LogLevel.Info.ToInt32(),
                        $"Beginning connector service dispose. " +
                        $"Current disposed flag is set to {_isDisposed}. " +
                        $"Caller method is '{ReflectionHelper.GetFullMethodName(2)}'",
                        ReflectionHelper.GetFullMethodName(1));

                    // If timer is present
                    if (_connectionCheckTimer != null)
                    {
                        logger?.WriteDBLog(LogLevel.Debug.ToInt32(), "Disposing connection checker");
                        // Unhooked before Stop and Dispose so no tick can run against the manager
                        // being torn down.
                        _connectionCheckTimer.Tick -= _connectionCheckTimer_Elapsed;
                        _connectionCheckTimer.Stop();
                        _connectionCheckTimer.Dispose();
                        _connectionCheckTimer = null;
                    }
                    else
                    {
                        logger?.WriteDBLog(LogLevel.Debug.ToInt32(), "_connectionCheckTimer is already null, nothing to dispose");
                    }

                    // Disposing connection handler
                    var connectionManager = scope.Resolve<IRabbitMQManager>();
                    // Connections are released before config and before the container.
                    connectionManager.Dispose();

                    // Disposing config manager
                    if (_config != null)
                    {
                        logger?.WriteDBLog(LogLevel.Debug.ToInt32(), "Disposing config");
                        _config.Dispose();
                        _config = null;
                    }
                    else
                    {
                        logger?.WriteDBLog(LogLevel.Debug.ToInt32(), "_config is already null, nothing to dispose");
                    }

                    logger?.WriteDBLog(LogLevel.Info.ToInt32(), 
                        "Connector stopped - " +
                        "all objects except container are disposed. " +
                        "Proceeding with container and finishing operation.");
                }

                // Disposing container in the end, to let other instances finish their life scopes
                if (_container != null)
                {
                    // The container goes last, after the teardown scope above has closed.
                    _container.Dispose();
                    _container = null;
                }
            }
        }

        /// <summary>
        /// Disposes components, not required
        /// </summary>
        /// <param name="disposing">If object should be disposed</param>
        protected override void Dispose(bool disposing)
        {
            // Only the designer component container is released here; connections and config are
            // released in DisposeService.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
