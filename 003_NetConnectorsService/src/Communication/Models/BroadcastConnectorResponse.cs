/*
 * Reply payload for a broadcast request. The lowercase property names become the JSON keys as
 * written, and status is written as its enum name through StringEnumConverter.
 */
using NetConnectors.Communication.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace NetConnectors.Communication.Models
{
    public class BroadcastConnectorResponse
    {
        public string id { get; private set; }        
        public string host { get; set; }        
        public string managedSystemId { get; set; }       
        public string connectorId { get; set; }        
        public string applicationId { get; set; }       
        public string lastError { get; set; }        
        public string date { get; set; }        
        public string operation { get; set; }        
        [JsonConverter(typeof(StringEnumConverter))]
        public BroadcastResultType status { get; set; }

        /// <summary>
        /// The id can be set only here. Operation starts as TESTCONNECTION and lastError as an
        /// empty string rather than null.
        /// </summary>
        public BroadcastConnectorResponse(string id)
        {
            this.id = id;
            operation = "TESTCONNECTION";
            lastError = "";
        }
    }
}
