/*
 * Two possible outcomes of a broadcast: Ok or Error.
 */
namespace NetConnectors.Communication.Enums
{
    public enum BroadcastResultType
    {
        Ok,
        Error
    }
}
