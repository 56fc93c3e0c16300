using System;
using System.IO;

namespace SharedModels.Helpers
{
    public static class ConfigHelper
    {
        private const string ConfigFileName = "ConnectorConfig.json";

        /// <summary>
        /// Path of the connector's JSON config file, beside the running program
        /// </summary>
        public static string GetPath()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigFileName);
        }
    }
}
