/*
 * Checks that attributes[0].metaData.requestID is present, is not JSON null and is not an empty
 * string, tested in that order. Each failure returns false with a message quoting the request's id
 * and parentAuditLogId. An exception during the check does not propagate; it becomes a false
 * result whose error holds the exception text.
 */
using System;
using Newtonsoft.Json.Linq;

namespace NetConnectors.Communication.FieldsMap.Validators
{
    internal class RequestIDValidator : IFieldValidator
    {
        public bool Validate(JObject request, out string error)
        {
            error = string.Empty;
            try
            {
                // Yields null when any step of the path is missing, such as no attributes, no
                // metaData or no requestID, so all of these report "not exist".
                var requestIdToken = request.SelectToken("attributes[0].metaData.requestID");
                if (requestIdToken == null)
                {
                    error = string.Format("The 'requestID' property not exist {{attributes:[{{metaData:{{requestID:<-MISSED}}}}],id:\"{0}\",parentAuditLogId:\"{1}\", ...}}", request["id"], request["parentAuditLogId"]);
                    return false;
                }

                if (requestIdToken.Type == JTokenType.Null)
                {
                    error = string.Format("The 'requestID' property is null {{attributes:[{{metaData:{{requestID:null}}}}],id:\"{0}\",parentAuditLogId:\"{1}\", ...}}", request["id"], request["parentAuditLogId"]);
                    return false;
                }

                // Only string tokens are tested for emptiness; a numeric or boolean requestID
                // passes.
                if (requestIdToken.Type == JTokenType.String && string.IsNullOrEmpty(requestIdToken.ToString()))
                {
                    error = string.Format("The 'requestID' property is empty {{attributes:[{{metaData:{{requestID:\"\"}}}}],id:\"{0}\",parentAuditLogId:\"{1}\", ...}}", request["id"], request["parentAuditLogId"]);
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
