/*
 * Contract for validating a raw broadcast request JSON string into a result object.
 */
namespace NetConnectors.Communication.Interfaces
{
    public interface IBroadcastRequestValidator
    {
        BroadcastRequestValidationResult ValidateRequest(string jsonString);
    }
}
