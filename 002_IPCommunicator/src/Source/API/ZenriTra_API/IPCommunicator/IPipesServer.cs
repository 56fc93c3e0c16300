/*
 * Contract for serving one named-pipe request with a handler that produces the reply data.
 */
using IPCommunicator.Models;
using System;
using System.Threading.Tasks;

namespace IPCommunicator.Interfaces
{
    public interface IPipesServer
    {
        Task StartSingleListener(string pipeName, Func<MessageInfo, string> handleRequestFunction);
    }
}
