using CryptCmdlet.Interfaces;

namespace CryptCmdlet.Workers
{
    public class DPAIPWorker : ICryptoWorker
    {
    }
}
