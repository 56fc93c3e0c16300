/*
 * Contract for reading one complete pipe message as a text string.
 */
using System.IO.Pipes;

namespace IPCommunicator.Interfaces
{
    public interface IIPCStringReader
    {
        string Read(PipeStream pipeStream);
    }
}
