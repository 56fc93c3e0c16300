/*
 * Contract that lists connection configs, raises OnConfigChanged with ConfigChangedArgs, and
 * offers ManualDispose rather than implementing IDisposable.
 */
using System;
using System.Collections.Generic;
using ConfigManager.ConfigEntities;
using NetConnectors.Configuration;

namespace NetConnectors.Interfaces
{
    public interface IConfigManager
    {
        event EventHandler<ConfigChangedArgs> OnConfigChanged;

        void ManualDispose();

        IEnumerable<ConnectionConfig> GetConnectionConfigs();
    }
}
