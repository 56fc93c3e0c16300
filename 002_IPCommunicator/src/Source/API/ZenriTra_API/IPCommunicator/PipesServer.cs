/*
 * Serves exactly one request on a named pipe on a background task. It creates a single-instance,
 * message-mode server pipe and blocks until a client connects. It then reads the request JSON,
 * passes the request to the handler and writes back one JSON message whose Data is the handler's
 * result and whose Header is the request's Header. The pipe is disposed after that one exchange,
 * so each further request needs another call.
 */
using IPCommunicator.Interfaces;
using IPCommunicator.Models;
using Newtonsoft.Json;
using System;
using System.IO.Pipes;
using System.Text;
using System.Threading.Tasks;

namespace IPCommunicator
{
    public class PipesServer : IPipesServer
    {
        private IIPCJsonReader _jsonReader;

        public PipesServer(IIPCJsonReader jsonReader)
        {
            _jsonReader = jsonReader;
        }

        public Task StartSingleListener(string pipeName, Func<MessageInfo, string> handleRequestFunction)
        {
            if (string.IsNullOrWhiteSpace(pipeName)) throw new ArgumentNullException(nameof(pipeName));
            if (handleRequestFunction == null) throw new ArgumentNullException(nameof(handleRequestFunction));

            return Task.Factory.StartNew(() =>
            {
                using (NamedPipeServerStream namedPipeServer = new NamedPipeServerStream(pipeName,
                    PipeDirection.InOut, 1, PipeTransmissionMode.Message))
                {
                    namedPipeServer.WaitForConnection();

                    MessageInfo request = _jsonReader.Read<MessageInfo>(namedPipeServer);
                    MessageInfo response = new MessageInfo();
                    response.Data = handleRequestFunction(request);
                    // Copying the request Header gives the reply the same header as the request.
                    response.Header = request.Header;
                    SendResponse(namedPipeServer, response);
                }
            });
        }

        private void SendResponse(NamedPipeServerStream namedPipeServer, MessageInfo response)
        {
            string message = JsonConvert.SerializeObject(response);
            byte[] buffer = Encoding.UTF8.GetBytes(message);

            namedPipeServer.Write(buffer, 0, buffer.Length);
        }
    }
}
