/*
 * Seven mappers each read one JSON path from the request with SelectToken and pass the string to
 * the matching builder setter. RequestParamCreator runs them in turn over the same builder, so
 * each fills only its own field. A missing path yields null, and that null is passed on to the
 * setter. Any exception is caught and dropped, so one failing mapper leaves its field as it was
 * and the remaining mappers still run.
 */
using Newtonsoft.Json.Linq;
using static SharedModels.Entities.RequestParams;
using System;

namespace NetConnectors.Communication.FieldsMap
{
    public class IdentityValueMapper : FieldMapper
    {
        protected override void FillMap(RequestParamsBuilder requestParams, JObject json)
        {
            try
            {
                // For {"attributes":[{"identityValue":"u1"}]} this gives "u1". With no attributes
                // array SelectToken returns null, the null-conditional skips ToString, and null
                // reaches the setter.
                string identityValue = json?
                                    .SelectToken("attributes[0].identityValue")?
                                    .ToString();
                requestParams.SetIdentityValue(identityValue);
            }
            catch (Exception)
            {
            }
        }
    }
    public class RequestIDMapper : FieldMapper
    {
        protected override void FillMap(RequestParamsBuilder requestParams, JObject json)
        {
            try
            {
                // Reads requestID nested under metaData of the first attribute rather than a
                // top-level property.
                string requestGUID = json?
                                    .SelectToken("attributes[0].metaData.requestID")?
                                    .ToString();

                requestParams.SetRequestId(requestGUID);
            }
            catch (Exception)
            {
            }
        }
    }
    public class ObjTypeMapper : FieldMapper
    {
        protected override void FillMap(RequestParamsBuilder requestParams, JObject json)
        {
            try
            {
                // Only the first entry of attributes is consulted; any further entries are
                // ignored.
                string objType = json?
                                .SelectToken("attributes[0].type")?
                                .ToString();

                requestParams.SetObjType(objType);
            }
            catch (Exception)
            {
            }
        }
    }
    public class ManagedSystemIdMapper : FieldMapper
    {
        protected override void FillMap(RequestParamsBuilder requestParams, JObject json)
        {
            try
            {
                string managedSystemId = json?
                                        .SelectToken("attributes[0].metaData.managedSystemId")?
                                        .ToString();

                requestParams.SetManagedSystemId(managedSystemId);
            }
            catch (Exception)
            {
            }
        }
    }
    public class ParentAuditLogIdMapper : FieldMapper
    {
        protected override void FillMap(RequestParamsBuilder requestParams, JObject json)
        {
            try
            {
                // Unlike the attribute mappers above, this one and the two after it read top-level
                // properties of the request object.
                string parentAuditLogId = json?
                                        .SelectToken("parentAuditLogId")?
                                        .ToString();

                requestParams.SetParentAuditLogId(parentAuditLogId);
            }
            catch (Exception)
            {
            }
        }
    }
    public class ProvisionRequestIdMapper : FieldMapper
    {
        protected override void FillMap(RequestParamsBuilder requestParams, JObject json)
        {
            try
            {
                string provisionRequestId = json?
                                        .SelectToken("provisionRequestId")?
                                        .ToString();

                requestParams.SetProvisionRequestId(provisionRequestId);
            }
            catch (Exception)
            {
            }
        }
    }
    public class RequestCreatedForSyncIdMapper : FieldMapper
    {
        protected override void FillMap(RequestParamsBuilder requestParams, JObject json)
        {
            try
            {
                string requestCreatedForSyncId = json?
                                        .SelectToken("requestCreatedForSyncId")?
                                        .ToString();

                requestParams.SetRequestCreatedForSyncId(requestCreatedForSyncId);
            }
            catch (Exception)
            {
            }
        }
    }
}
