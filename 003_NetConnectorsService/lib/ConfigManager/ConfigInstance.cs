/*
 * A flat settings object made only of public get/set properties, so a JSON deserializer can fill
 * it by property name. Values the file leaves out keep their C# defaults: 0, false or null. Global
 * broker and logging values sit beside RabbitMQQueues, which holds one entry per queue.
 */
using System.Collections.Generic;
using ConfigManager.ConfigEntities;

namespace ConfigManager
{
    /// <summary>
    /// The connector's JSON config file
    /// </summary>
    public class ConfigInstance
    {
        public string ConnectorName { get; set; }
        public int LogLevel { get; set; }
        public int LogSize { get; set; }
        public bool IsStatusLogEnabled { get; set; }
        public bool IsRabbitMQEnabled { get; set; }
        public string RabbitMQHost { get; set; }
        public ushort RabbitMQPort { get; set; }
        public string RabbitMQUsername { get; set; }
        public string RabbitMQPassword { get; set; }
        public string RabbitMQVhost { get; set; }
        public bool IsTLSEnabled { get; set; }
        /// <summary>
        /// Each entry is a RabbitMQQueue: a case-insensitive dictionary whose typed getters return
        /// null for keys the queue does not set.
        /// </summary>
        public ConfigCollection<RabbitMQQueue> RabbitMQQueues { get; set; }
        public int FlushTimer { get; set; }
        public bool IsSaveRequestEnabled { get; set; }
        public bool LogSearchResponses { get; set; }
        public ushort ExecutionTimeoutMin { get; set; }
        public uint SearchResponseBatchSize { get; set; }
        public string RequestRunnerPath { get; set; }
        public bool DisableManSysHealthcheckRequests { get; set; }
        public List<string> SecureStringAttributes { get; set; }
    }
}
