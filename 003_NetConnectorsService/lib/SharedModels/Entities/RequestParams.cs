/*
 * Holds the identifiers of one request. The properties have private setters, so only the nested
 * builder, which as a nested class can reach them, fills them in. Values that are never set stay
 * null.
 */
namespace SharedModels.Entities
{
    /// <summary>
    /// Parameters of a received request, handed on to the request runner and to the response
    /// </summary>
    public class RequestParams
    {
        public string IdentityValue { get; private set; }
        public string RequestId { get; private set; }
        public string ObjType { get; private set; }
        public string ManagedSystemId { get; private set; }
        public string ParentAuditLogId { get; private set; }
        public string ProvisionRequestId { get; private set; }
        public string RequestCreatedForSyncId { get; private set; }
        public string ApplicationID { get; private set; }
        public string QueueName { get; private set; }
        public string TypeID { get; private set; }
        public string CorrelationID { get; private set; }

        public class RequestParamsBuilder
        {
            /// <summary>
            /// One instance per builder: each setter changes it directly, and Build hands it out.
            /// </summary>
            private readonly RequestParams _params = new RequestParams();

            /// <summary>
            /// Each setter returns the builder so that calls can be chained.
            /// </summary>
            public RequestParamsBuilder SetIdentityValue(string value) { _params.IdentityValue = value; return this; }
            public RequestParamsBuilder SetRequestId(string value) { _params.RequestId = value; return this; }
            public RequestParamsBuilder SetObjType(string value) { _params.ObjType = value; return this; }
            public RequestParamsBuilder SetManagedSystemId(string value) { _params.ManagedSystemId = value; return this; }
            public RequestParamsBuilder SetParentAuditLogId(string value) { _params.ParentAuditLogId = value; return this; }
            public RequestParamsBuilder SetProvisionRequestId(string value) { _params.ProvisionRequestId = value; return this; }
            public RequestParamsBuilder SetRequestCreatedForSyncId(string value) { _params.RequestCreatedForSyncId = value; return this; }
            public RequestParamsBuilder SetApplicationID(string value) { _params.ApplicationID = value; return this; }
            public RequestParamsBuilder SetQueueName(string value) { _params.QueueName = value; return this; }
            public RequestParamsBuilder SetTypeID(string value) { _params.TypeID = value; return this; }
            public RequestParamsBuilder SetCorrelationID(string value) { _params.CorrelationID = value; return this; }

            /// <summary>
            /// Returns the same instance every time, not a copy. Setter calls made after Build
            /// still change the object already handed out, so each request needs its own builder.
            /// </summary>
            public RequestParams Build()
            {
                return _params;
            }
        }
    }
}
