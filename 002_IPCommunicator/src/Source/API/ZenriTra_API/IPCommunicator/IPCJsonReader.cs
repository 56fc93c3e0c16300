/*
 * Reads a whole pipe message as text through the injected string reader, then turns that JSON into
 * the requested type with Newtonsoft.Json.
 */
using IPCommunicator.Interfaces;
using Newtonsoft.Json;
using System.IO.Pipes;

namespace IPCommunicator
{
    public class IPCJsonReader : IIPCJsonReader
    {
        private IIPCStringReader _stringReader;

        public IPCJsonReader(IIPCStringReader stringReader)
        {
            _stringReader = stringReader;
        }

        public T Read<T>(PipeStream pipeStream)
        {
            var responseData = _stringReader.Read(pipeStream);
            return JsonConvert.DeserializeObject<T>(responseData);
        }
    }
}
