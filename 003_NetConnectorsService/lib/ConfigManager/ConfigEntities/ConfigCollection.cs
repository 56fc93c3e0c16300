using System.Collections.Generic;

namespace ConfigManager.ConfigEntities
{
    /// <summary>
    /// A list of config entries
    /// </summary>
    public class ConfigCollection<T> : List<T>
    {
    }
}
