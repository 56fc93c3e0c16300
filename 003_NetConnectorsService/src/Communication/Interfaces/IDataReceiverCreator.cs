/*
 * Declares IDataReceiverCreator, an IDataCreator with no members of its own.
 */
namespace NetConnectors.Communication.Interfaces
{
    public interface IDataReceiverCreator : IDataCreator
    {
    }
}
