/*
 * Holds one queue connection's settings as a single object. The constructor copies each argument
 * into a property of the same meaning, and the private setters mean nothing outside the class can
 * change them afterwards. RabbitMQConnectionParamsBuilder later copies every property, one to one,
 * into a RabbitMQConnectionParams.
 */
using System.Collections.Generic;

namespace ConfigManager.ConfigEntities
{
    /// <summary>
    /// Settings of one queue connection: the queue's own values, else the global ones
    /// </summary>
    public class ConnectionConfig
    {
        /// <summary>
        /// Many neighbouring parameters share a type (strings, bools, ushorts), so two swapped
        /// positional arguments still compile and silently land in the wrong property. Named
        /// arguments at the call site guard against this.
        /// </summary>
        public ConnectionConfig(string host, string login, string password, ushort port, string vHost,
            bool isTLSEnabled, bool isRabbitMQEnabled, bool isSaveRequestEnabled, bool logSearchResponses,
            string receiveQueueName, string responseQueueName, string queueType, ushort consumerConcurrency,
            ushort flushTimeout, bool isStatusLogEnabled, int logLevel, string connectorName, int executionTimeout,
            int fileLogSize, uint searchResponseBatchSize, string runnerPath, bool disableHealthcheck,
            List<string> securedAttributes)
        {
            Host = host;
            Login = login;
            Password = password;
            Port = port;
            VHost = vHost;
            IsTLSEnabled = isTLSEnabled;
            IsRabbitMQEnabled = isRabbitMQEnabled;
            IsSaveRequestEnabled = isSaveRequestEnabled;
            LogSearchResponses = logSearchResponses;
            ReceiveQueueName = receiveQueueName;
            ResponseQueueName = responseQueueName;
            QueueType = queueType;
            ConsumerConcurrency = consumerConcurrency;
            FlushTimeout = flushTimeout;
            IsStatusLogEnabled = isStatusLogEnabled;
            LogLevel = logLevel;
            ConnectorName = connectorName;
            ExecutionTimeout = executionTimeout;
            FileLogSize = fileLogSize;
            SearchResponseBatchSize = searchResponseBatchSize;
            RunnerPath = runnerPath;
            DisableHealthcheck = disableHealthcheck;
            // Only the reference is stored, so the caller and this object share one list. A later
            // change to it through either is seen by both, and RabbitMQConnectionParams gets the
            // same instance too.
            SecuredAttributes = securedAttributes;
        }

        public string Host { get; private set; }
        public string Login { get; private set; }
        public string Password { get; private set; }
        /// <summary>
        /// 0 is a valid value here: RabbitMQConnectionFactory turns a port of 0 into the client
        /// library's default port.
        /// </summary>
        public ushort Port { get; private set; }
        public string VHost { get; private set; }
        public bool IsTLSEnabled { get; private set; }
        public bool IsRabbitMQEnabled { get; private set; }
        public bool IsSaveRequestEnabled { get; private set; }
        public bool LogSearchResponses { get; private set; }
        public string ReceiveQueueName { get; private set; }
        public string ResponseQueueName { get; private set; }
        public string QueueType { get; private set; }
        public ushort ConsumerConcurrency { get; private set; }
        public ushort FlushTimeout { get; private set; }
        public bool IsStatusLogEnabled { get; private set; }
        public int LogLevel { get; private set; }
        public string ConnectorName { get; private set; }
        public int ExecutionTimeout { get; private set; }
        public int FileLogSize { get; private set; }
        /// <summary>
        /// Copied unchanged into RabbitMQConnectionParams.SearchResponseBatchSize by the params
        /// builder.
        /// </summary>
        public uint SearchResponseBatchSize { get; private set; }
        public string RunnerPath { get; private set; }
        public bool DisableHealthcheck { get; private set; }
        public List<string> SecuredAttributes { get; private set; }
    }
}
