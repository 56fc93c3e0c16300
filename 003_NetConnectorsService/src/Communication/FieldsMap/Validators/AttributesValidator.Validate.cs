/*
 * Checks that a JSON request carries a usable 'attributes' property. It returns false when the
 * property is absent, JSON null or an empty array, with a message quoting the request's id and
 * parentAuditLogId.
 */
using System;
using Newtonsoft.Json.Linq;

namespace NetConnectors.Communication.FieldsMap.Validators
{
    internal partial class AttributesValidator
    {
        public bool Validate(JObject request, out string error)
        {
            error = string.Empty;
            try
            {
                // SelectToken returns null when the path is absent, which is a different case from
                // a property that is present with a JSON null value.
                var attributesToken = request.SelectToken("attributes");
                if (attributesToken == null)
                {
                    // Doubled braces print as single literal braces in string.Format, so the
                    // message shows a JSON-like sketch of the request.
                    error = string.Format("The 'attributes' property not exist {{attributes:<-MISSED,id:\"{0}\",parentAuditLogId:\"{1}\", ...}}", request["id"], request["parentAuditLogId"]);
                    return false;
                }

                if (attributesToken.Type == JTokenType.Null)
                {
                    error = string.Format("The 'attributes' property is null {{attributes:null,id:\"{0}\",parentAuditLogId:\"{1}\", ...}}", request["id"], request["parentAuditLogId"]);
                    return false;
                }

                // Only an empty array fails here; an object or any other non-null value passes.
                if (attributesToken.Type == JTokenType.Array && !((JArray)attributesToken).HasValues)
                {
                    error = string.Format("The 'attributes' property is empty {{attributes:[],id:\"{0}\",parentAuditLogId:\"{1}\", ...}}", request["id"], request["parentAuditLogId"]);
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
