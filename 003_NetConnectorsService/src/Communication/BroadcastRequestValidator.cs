/*
 * Parses a JSON string into a BroadcastRequest and returns a validation result instead of
 * throwing. A request is valid only if it parses, has a managedSystem, and that system has a
 * non-empty id and connectorId.
 */
using System;
using NetConnectors.Communication.Interfaces;
using NetConnectors.Communication.Models;
using Newtonsoft.Json;

namespace NetConnectors.Communication
{
    internal class BroadcastRequestValidator : IBroadcastRequestValidator
    {
        public BroadcastRequestValidationResult ValidateRequest(string jsonString)
        {
            // Declared outside the try so the catch can still attach whatever was parsed. If
            // deserialization itself threw, the result carries null.
            BroadcastRequest broadcastRequest = null;

            try
            {
                broadcastRequest = JsonConvert.DeserializeObject<BroadcastRequest>(jsonString);

                // JsonConvert can return null, for example for the JSON literal null. Both levels
                // are checked before any property is read.
                if (broadcastRequest == null || broadcastRequest.managedSystem == null)
                {
                    return BroadcastRequestValidationResult.Invalid(
                        "broadcastRequest or underlying managedSystem is null at ValidateRequest",
                        broadcastRequest);
                }

                if (string.IsNullOrEmpty(broadcastRequest.managedSystem.id))
                {
                    return BroadcastRequestValidationResult.Invalid(
                        "id is null at broadcastRequest.managedSystem.id.", broadcastRequest);
                }

                if (string.IsNullOrEmpty(broadcastRequest.managedSystem.connectorId))
                {
                    return BroadcastRequestValidationResult.Invalid(
                        "connectorId is null at broadcastRequest.managedSystem.id.", broadcastRequest);
                }

                return BroadcastRequestValidationResult.Valid(broadcastRequest);
            }
            catch (Exception e)
            {
                // Malformed JSON and any other exception become an Invalid result whose message
                // holds the exception text and the raw input.
                return BroadcastRequestValidationResult.Invalid(
                    $"error while validating broadcast request - '{e}'. Message was - '{jsonString}'", broadcastRequest);
            }
        }
    }
}
