/*
 * Communication kinds with explicit values 1 and 2, so a default (zero) value matches no member.
 */
namespace NetConnectors.Communication.Enums
{
    public enum CommunicationTypes
    {
        BroadcastDashboard = 1,
        Data = 2
    }
}
