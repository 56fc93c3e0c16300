/*
 * Contract for sending one message over a named pipe and awaiting its reply.
 */
using IPCommunicator.Models;
using System;
using System.Threading.Tasks;

namespace IPCommunicator.Interfaces
{
    public interface IPipesClient
    {
        Task<MessageInfo> RequestProcessing(MessageInfo messageInfo, TimeSpan timeout, string pipeName);
    }
}
