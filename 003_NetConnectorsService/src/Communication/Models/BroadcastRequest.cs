/*
 * Broadcast request body whose JSON property named object deserializes into the managed-system
 * reference.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NetConnectors.Communication.Models
{
    public class BroadcastRequest
    {
        [JsonProperty("object")]
        public BroadcastManagedSystem managedSystem { get; set; }
    }
}
