using System;
using System.Collections.Generic;

namespace ConfigManager.ConfigEntities
{
    /// <summary>
    /// One queue's settings; a key the queue does not set gives null, so the global value is used
    /// </summary>
    public class RabbitMQQueue : Dictionary<string, object>
    {
        public RabbitMQQueue() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        public string GetStringValue(string key)
        {
            return TryGetValue(key, out var value) ? value?.ToString() : null;
        }

        public int? GetIntValue(string key)
        {
            return TryGetValue(key, out var value) && value != null ? Convert.ToInt32(value) : (int?)null;
        }

        public bool? GetBoolValue(string key)
        {
            return TryGetValue(key, out var value) && value != null ? Convert.ToBoolean(value) : (bool?)null;
        }
    }
}
