/*
 * Checks that the first element of a request's attributes array carries a usable metaData value,
 * rejecting it when the token is missing, JSON null, or an object with no properties. Each failure
 * message quotes the request's id and parentAuditLogId, and any exception during the check becomes
 * a false result carrying the exception text instead of propagating.
 */
using System;
using Newtonsoft.Json.Linq;

namespace NetConnectors.Communication.FieldsMap.Validators
{
    internal class MetaDataValidator : IFieldValidator
    {
        public bool Validate(JObject request, out string error)
        {
            error = string.Empty;
            try
            {
                // Yields null when any step of the path is absent, such as no attributes array or
                // an empty one, so all of these share the "not exist" message.
                var metaDataToken = request.SelectToken("attributes[0].metaData");
                if (metaDataToken == null)
                {
                    error = string.Format("The 'metaData' property not exist {{attributes:[{{metaData:<-MISSED}}],id:\"{0}\",parentAuditLogId:\"{1}\", ...}}", request["id"], request["parentAuditLogId"]);
                    return false;
                }

                if (metaDataToken.Type == JTokenType.Null)
                {
                    error = string.Format("The 'metaData' property is null {{attributes:[{{metaData:null}}],id:\"{0}\",parentAuditLogId:\"{1}\", ...}}", request["id"], request["parentAuditLogId"]);
                    return false;
                }

                // A metaData value that is not an object, such as a string or number, passes; only
                // an object with no properties is rejected.
                if (metaDataToken.Type == JTokenType.Object && !((JObject)metaDataToken).HasValues)
                {
                    error = string.Format("The 'metaData' property is empty {{attributes:[{{metaData:{{}}}}],id:\"{0}\",parentAuditLogId:\"{1}\", ...}}", request["id"], request["parentAuditLogId"]);
                    return false;
                }
            }
            catch (Exception ex)
            {
                error = "Could not validate the  'attributes' property, Exception: " + ex;
                return false;
            }

            return true;
        }
    }
}
