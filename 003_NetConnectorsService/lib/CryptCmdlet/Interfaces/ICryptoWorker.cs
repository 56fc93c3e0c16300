/*
 * An interface with no members; SymmetricCrypt takes an implementation of it.
 */
namespace CryptCmdlet.Interfaces
{
    public interface ICryptoWorker
    {
    }
}
