/*
 * Declares DPAPIWorker as an ICryptoWorker that adds no members of its own.
 */
using CryptCmdlet.Interfaces;

namespace CryptCmdlet.Workers
{
    public class DPAPIWorker : ICryptoWorker
    {
    }
}
