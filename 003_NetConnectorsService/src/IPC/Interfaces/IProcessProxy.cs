/*
 * Disposable contract for starting an executable and raising events for close, standard output and
 * error text; Start takes the arguments before the path.
 */
using System;

namespace NetConnectors.IPC.Interfaces 
{
    public interface IProcessProxy :  IDisposable
    {
        void Start(string args, string exePath);

        event EventHandler OnClosed;
        event EventHandler<string> OutputDataReceived;
        event EventHandler<string> ErrorDataReceived;
    }
}
