/*
 * Contract for reading one pipe message and deserializing it into a type.
 */
using System.IO.Pipes;

namespace IPCommunicator.Interfaces
{
    public interface IIPCJsonReader
    {
        T Read<T>(PipeStream pipeStream);
    }
}
