/*
 * Managed-system reference inside a broadcast request, holding its id and connector id.
 */
using Newtonsoft.Json.Linq;

namespace NetConnectors.Communication.Models
{
    public class BroadcastManagedSystem
    {
        public string id { get; set; }        
        public string connectorId { get; set; }
    }
}
