/*
 * Declares an interface that adds nothing to IDataCreator.
 */
namespace NetConnectors.Communication.Interfaces
{
    public interface IDataBroadcastReceiverCreator : IDataCreator
    {
    }
}
