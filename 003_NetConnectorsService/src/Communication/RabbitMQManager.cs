/*
 * Owns one host object per distinct broker host name and passes connection updates and health
 * checks on to them. An update disposes hosts whose name no longer appears in the parameters. It
 * then groups the parameters by broker host, ignoring case, builds missing hosts through the
 * shared host builder and gives each host its group. The update, CheckConnection and Dispose take
 * the same lock, so the host list is never changed while it is being walked. Errors are written
 * through the log manager resolved in the constructor.
 */
using Autofac;
using LogCmdlet.API.Interfaces;
using NetConnectors.Communication.Interfaces;
using NetConnectors.Helpers;
using NetConnectors.Interfaces;
using RabbitMQOperator.Entities;
using SharedModels.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NetConnectors.Communication
{
    internal class RabbitMQManager : IRabbitMQManager, IDisposable
    {
        #region Property
        private IRabbitMQHostBuilder _rabbitMQHostBuilder;
        private IContainer _container;
        private LogCmdlet.API.Interfaces.ILogManager _logManager;
        /// <summary>
        /// Names here are unique ignoring case, because a host is built only when no existing one
        /// matches its group key.
        /// </summary>
        private List<IRabbitMQHost> _rabbitMQHosts = new List<IRabbitMQHost>();
        private bool _isDisposed;
        private object _lockRabbitMQHostsObject = new object();
        #endregion
        #region Public property
        public bool IsDisposed => _isDisposed;
        #endregion
        public RabbitMQManager(IContainer container)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container), $"Container cannot be null at RabbitMQ manager initialization");
            _logManager = container.Resolve<LogCmdlet.API.Interfaces.ILogManager>();
            _logManager.WriteDBLog(LogLevel.Debug.ToInt32(), $"Starting RabbitMQManager initialization", null, null, null);
            // One builder instance is shared by every host created later.
            _rabbitMQHostBuilder = _container.Resolve<IRabbitMQHostBuilder>();
            _logManager.WriteDBLog(LogLevel.Debug.ToInt32(), $"RabbitMQManager initialization complete", null, null, null);
        }

        public void UpdateConnections(IEnumerable<RabbitMQConnectionParams> connectionParams)
        {
            if (_isDisposed)
            {
                return;
            }
            UpdateHostConnections(connectionParams);
        }
        private void UpdateHostConnections(IEnumerable<RabbitMQConnectionParams> connectionParams)
        {
            // Checked before the lock and again inside it, so a call racing with Dispose returns
            // instead of touching the nulled host list.
            if(_isDisposed)
            {
                return;
            }
            lock (_lockRabbitMQHostsObject)
            {
                if (_isDisposed)
                {
                    return;
                }
                //Find rabbitmq hosts that are not included in the current connection params and remove it
                var rabbitMQHostsKeysFromconnectionParams = connectionParams.Select(c => c.BrokerHost);
                // For example, with hosts [A, B] and parameters for a and C, B is removed and
                // disposed here. A then matches the a group ignoring case and is updated, and C is
                // built new.
                var removeConnectionHosts = _rabbitMQHosts.Select(h => h.Host)
                .Except(rabbitMQHostsKeysFromconnectionParams, StringComparer.CurrentCultureIgnoreCase)
                .ToList();
                // Remove all the hosts that are not in the connection configuration
                foreach (var host in _rabbitMQHosts.Where(h => removeConnectionHosts.Contains(h.Host, StringComparer.CurrentCultureIgnoreCase)).ToList())
                {
                    // A host is disposed only if it was actually removed from the list, so each
                    // removed host is disposed once.
                    if (_rabbitMQHosts.Remove(host))
                    {
                        host.Dispose();
                    }
                }
                // Create or update all new RabbitMQ hosts from connection parameters
                foreach (var connectionGroup in connectionParams.GroupBy(c => c.BrokerHost, StringComparer.CurrentCultureIgnoreCase))
                {
                    // Get RabbitMQHost cause at the same host it may exist any connection to RabbitMQ server in the same broker
                    IRabbitMQHost rabbitMQHost = _rabbitMQHosts.FirstOrDefault(h => string.Equals(h.Host, connectionGroup.Key, StringComparison.CurrentCultureIgnoreCase));
                    if (rabbitMQHost == null)
                    {
                        // The builder keeps the name in its own state, so SetHost must come right
                        // before Build; the lock keeps two updates from interleaving these calls.
                        _rabbitMQHostBuilder.SetHost(connectionGroup.Key);
                        IRabbitMQHost newHost = _rabbitMQHostBuilder.Build();
                        _rabbitMQHosts.Add(newHost);
                        rabbitMQHost = newHost;
                    }
                    // Each host named in the parameters, new or existing, receives its full group,
                    // and the host drops any queue that is missing from that group.
                    rabbitMQHost.UpdateConnections(connectionGroup.ToArray());
                }
            }
        }

        public void CheckConnection()
        {
            lock (_lockRabbitMQHostsObject)
            {
                if (_isDisposed)
                {
                    return;
                }
                foreach (var host in _rabbitMQHosts)
                {
                    try
                    {
                        host.CheckConnection();
                    }
                    catch (Exception ex)
                    {
                        // Only the exception message is logged here, and the remaining hosts are
                        // still checked.
                        _logManager.WriteDBLog(LogLevel.Error.ToInt32(), $"Error checking connection for RabbitMQ host {host.Host}: {ex.Message}", null, null, null);
                    }
                }
            }
        }

        public void Dispose()
        {
            // Same double check as in the update: skip when disposed, then recheck under the lock
            // so two callers cannot both dispose the hosts.
            if (_isDisposed) return;
            lock (_lockRabbitMQHostsObject)
            {
                if (_isDisposed) return;
                // Dispose all hosts
                if (_rabbitMQHosts != null)
                {
                    foreach(var host in _rabbitMQHosts)
                    {
                        // Each host disposes its own contexts before the list is cleared and set
                        // to null.
                        host.Dispose();
                    }
                }
                _rabbitMQHosts?.Clear();
                _rabbitMQHosts = null;
                _isDisposed = true;
            }
            _container = null;
        }
    }
}
