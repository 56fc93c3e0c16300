using System;
using System.Collections.Generic;
using ConfigManager.ConfigEntities;

namespace NetConnectors.Configuration
{
    /// <summary>
    /// Represents an object that contains info about runtime config changes
    /// </summary>
    public class ConfigChangedArgs : EventArgs
    {
        /// <summary>
        /// Stores the sequence as given. From ConfigManager it is a built list, empty when disposed
        /// or when no queues are configured.
        /// </summary>
        public ConfigChangedArgs(IEnumerable<ConnectionConfig> connectionConfigs)
        {
            ConnectionConfigs = connectionConfigs;
        }

        /// <summary>
        /// Changed rabbitMQ connection params
        /// </summary>
        public IEnumerable<ConnectionConfig> ConnectionConfigs { get; private set; }
    }
}
