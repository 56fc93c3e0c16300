/*
 * Holds the header as a plain data object. Its auto-properties have no defaults, so RequestParams
 * and the list stay null, the numbers zero and the flags false until a caller sets them.
 */
using System.Collections.Generic;
using SharedModels.Entities;

namespace SharedModels
{
    /// <summary>
    /// Header sent to the request runner beside the request itself
    /// </summary>
    public class IPHeaderParams
    {
        public string ConnectorOperation { get; set; }
        public int MinLogLevel { get; set; }
        public string RequestID { get; set; }
        public string ConnectorName { get; set; }
        public bool SaveSimulationRequest { get; set; }
        public int BatchSize { get; set; }
        public RequestParams RequestParams { get; set; }
        public bool IsStatusLogEnabled { get; set; }
        public List<string> SecureStringAttributes { get; set; }
    }
}
