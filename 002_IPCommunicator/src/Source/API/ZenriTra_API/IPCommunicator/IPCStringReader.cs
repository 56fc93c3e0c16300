/*
 * Reads one complete pipe message as UTF-8 text via the GetString extension.
 */
using IPCommunicator.Helpers;
using IPCommunicator.Interfaces;
using System.IO.Pipes;

namespace IPCommunicator
{
    public class IPCStringReader : IIPCStringReader
    {
        public string Read(PipeStream pipeStream)
        {
            return pipeStream.GetString();
        }
    }
}
