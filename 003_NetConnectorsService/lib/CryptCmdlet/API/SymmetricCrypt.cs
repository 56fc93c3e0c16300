/*
 * Stores the ICryptoWorker handed to its constructor in a read-only field.
 */
using CryptCmdlet.Interfaces;

namespace CryptCmdlet.API
{
    public class SymmetricCrypt
    {
        private readonly ICryptoWorker _cryptoWorker;

        public SymmetricCrypt(ICryptoWorker cryptoWorker)
        {
            _cryptoWorker = cryptoWorker;
        }
    }
}
