/*
 * Plain settable properties that RabbitMQConnectionParamsBuilder fills from a ConnectionConfig.
 * Some property names differ from the config's, for example UserName from Login. The seven broker
 * connection properties carry both the RabbitMQBrokerReconnect and RabbitMQBroadcastReconnect
 * attributes. The receive queue, queue type and concurrency carry only RabbitMQBrokerReconnect,
 * and the rest carry neither.
 */
using System.Collections.Generic;
using RabbitMQOperator.Entities.Attributes;

namespace RabbitMQOperator.Entities
{
    /// <summary>
    /// Everything one queue's workers need: the broker connection, the queues and the request settings
    /// </summary>
    public class RabbitMQConnectionParams
    {
        /// <summary>
        /// Used as both the host to connect to and the TLS server name in
        /// RabbitMQConnectionFactory.
        /// </summary>
        [RabbitMQBrokerReconnect, RabbitMQBroadcastReconnect]
        public string BrokerHost { get; set; }

        /// <summary>
        /// 0 means the client library's default port.
        /// </summary>
        [RabbitMQBrokerReconnect, RabbitMQBroadcastReconnect]
        public ushort Port { get; set; }

        [RabbitMQBrokerReconnect, RabbitMQBroadcastReconnect]
        public string UserName { get; set; }

        [RabbitMQBrokerReconnect, RabbitMQBroadcastReconnect]
        public string Password { get; set; }

        /// <summary>
        /// Null becomes "/" when the connection is opened.
        /// </summary>
        [RabbitMQBrokerReconnect, RabbitMQBroadcastReconnect]
        public string VirtualHost { get; set; }

        [RabbitMQBrokerReconnect, RabbitMQBroadcastReconnect]
        public bool IsTLSEnabled { get; set; }

        [RabbitMQBrokerReconnect, RabbitMQBroadcastReconnect]
        public bool IsRabbitMQEnabled { get; set; }

        [RabbitMQBrokerReconnect]
        public string ReceiveQueueName { get; set; }

        [RabbitMQBrokerReconnect]
        public string QueueType { get; set; }

        [RabbitMQBrokerReconnect]
        public ushort Concurrency { get; set; }

        /// <summary>
        /// RabbitMQDataSender publishes its responses to this queue.
        /// </summary>
        public string ResponseQueueName { get; set; }
        public bool IsSaveRequestEnabled { get; set; }
        public bool LogSearchResponses { get; set; }
        public ushort FlushTimer { get; set; }
        public bool IsStatusLogEnabled { get; set; }
        public int LogLevel { get; set; }
        public string ConnectorName { get; set; }
        public int ExecutionTimeoutMin { get; set; }
        public int LogSize { get; set; }
        public uint SearchResponseBatchSize { get; set; }
        public string RequestRunnerPath { get; set; }
        public bool DisableManSysHealthcheckRequests { get; set; }
        /// <summary>
        /// The same list instance as the ConnectionConfig's SecuredAttributes; the builder copies
        /// only the reference.
        /// </summary>
        public List<string> SecureStringAttributes { get; set; }
    }
}
