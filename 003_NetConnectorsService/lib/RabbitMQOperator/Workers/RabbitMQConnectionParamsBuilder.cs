/*
 * Keeps the queue configs handed to SetQueueConnectionsConfig. Build then projects each one, in
 * order, into a new RabbitMQConnectionParams. Each value is copied unchanged, and only some names
 * differ between the two types.
 */
using System.Collections.Generic;
using System.Linq;
using ConfigManager.ConfigEntities;
using RabbitMQOperator.Entities;
using RabbitMQOperator.Interfaces;

namespace RabbitMQOperator.Workers
{
    /// <summary>
    /// Makes one set of connection params per configured queue
    /// </summary>
    public class RabbitMQConnectionParamsBuilder : IRabbitMQConnectionParamsBuilder
    {
        /// <summary>
        /// Starts empty, so calling Build before SetQueueConnectionsConfig returns an empty array
        /// rather than throwing.
        /// </summary>
        private IEnumerable<ConnectionConfig> _connectionConfigs = Enumerable.Empty<ConnectionConfig>();

        public void SetQueueConnectionsConfig(IEnumerable<ConnectionConfig> connectionConfigs)
        {
            // The sequence is stored without copying and enumerated only when Build runs. A lazy
            // query is therefore re-run on each Build, and passing null makes Build throw.
            _connectionConfigs = connectionConfigs;
        }

        public RabbitMQConnectionParams[] Build()
        {
            // Every Build returns new params objects. The renamed pairs are Login to UserName,
            // ConsumerConcurrency to Concurrency, FlushTimeout to FlushTimer, ExecutionTimeout to
            // ExecutionTimeoutMin, FileLogSize to LogSize, RunnerPath to RequestRunnerPath,
            // DisableHealthcheck to DisableManSysHealthcheckRequests and SecuredAttributes to
            // SecureStringAttributes.
            return _connectionConfigs.Select(config => new RabbitMQConnectionParams
            {
                BrokerHost = config.Host,
                Port = config.Port,
                UserName = config.Login,
                Password = config.Password,
                VirtualHost = config.VHost,
                IsTLSEnabled = config.IsTLSEnabled,
                IsRabbitMQEnabled = config.IsRabbitMQEnabled,
                ReceiveQueueName = config.ReceiveQueueName,
                QueueType = config.QueueType,
                Concurrency = config.ConsumerConcurrency,
                ResponseQueueName = config.ResponseQueueName,
                IsSaveRequestEnabled = config.IsSaveRequestEnabled,
                LogSearchResponses = config.LogSearchResponses,
                FlushTimer = config.FlushTimeout,
                IsStatusLogEnabled = config.IsStatusLogEnabled,
                LogLevel = config.LogLevel,
                ConnectorName = config.ConnectorName,
                ExecutionTimeoutMin = config.ExecutionTimeout,
                LogSize = config.FileLogSize,
                SearchResponseBatchSize = config.SearchResponseBatchSize,
                RequestRunnerPath = config.RunnerPath,
                DisableManSysHealthcheckRequests = config.DisableHealthcheck,
                SecureStringAttributes = config.SecuredAttributes
            }).ToArray();
        }
    }
}
