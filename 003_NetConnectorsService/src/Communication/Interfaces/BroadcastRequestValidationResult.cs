/*
 * Outcome of checking a broadcast request: a validity flag, an optional error message and the
 * parsed request, built through the Valid and Invalid factories.
 */
namespace NetConnectors.Communication.Interfaces
{
    using NetConnectors.Communication.Models;

    public class BroadcastRequestValidationResult
    {
        public bool IsValid { get; set; }
        public string ErrorMessage { get; set; }
        public BroadcastRequest BroadcastRequest { get; set; }
        public BroadcastRequestValidationResult(bool isValid, BroadcastRequest broadcastRequest = null, string errorMessage = null)
        {
            IsValid = isValid;
            ErrorMessage = errorMessage;
            BroadcastRequest = broadcastRequest;
        }
        public static BroadcastRequestValidationResult Valid(BroadcastRequest broadcastRequest)
        {
            return new BroadcastRequestValidationResult(true, broadcastRequest);
        }

        /// <summary>
        /// The request is kept even when it is invalid, so callers can still refer to it.
        /// ErrorMessage stays null on valid results.
        /// </summary>
        public static BroadcastRequestValidationResult Invalid(string errorMessage, BroadcastRequest broadcastRequest)
        {
            return new BroadcastRequestValidationResult(false, broadcastRequest, errorMessage);
        }
    }
}
