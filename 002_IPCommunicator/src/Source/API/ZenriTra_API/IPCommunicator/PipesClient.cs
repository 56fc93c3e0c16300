/*
 * Sends a MessageInfo as JSON to a named-pipe server on the local machine and returns the reply on
 * a background task. The request is serialized first. The client then connects within the given
 * timeout, switches to message read mode, writes the bytes in one Write and reads the reply
 * through the injected JSON reader. A connection timeout yields a null result instead of a faulted
 * task.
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
    public class PipesClient : IPipesClient
    {
        private IIPCJsonReader _jsonReader;

        public PipesClient(IIPCJsonReader jsonReader)
        {
            _jsonReader = jsonReader;
        }

        public Task<MessageInfo> RequestProcessing(MessageInfo messageInfo, TimeSpan timeout, string pipeName)
        {
            if (string.IsNullOrEmpty(pipeName))
            {
                throw new ArgumentNullException(nameof(pipeName));
            }

            if (messageInfo == null)
            {
                throw new ArgumentNullException(nameof(messageInfo));
            }

            return Task.Factory.StartNew(() =>
            {
                string message = JsonConvert.SerializeObject(messageInfo);

                using (NamedPipeClientStream namedPipeClient = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut))
                {
                    try
                    {
                        // The timeout is cut to whole milliseconds, so 1.5 seconds becomes 1500.
                        namedPipeClient.Connect((int)timeout.TotalMilliseconds);
                    }
                    catch (TimeoutException)
                    {
                        return null;
                    }

                    if (namedPipeClient.IsConnected)
                    {
                        // Message mode makes the reader's IsMessageComplete check mark where the
                        // reply ends.
                        namedPipeClient.ReadMode = PipeTransmissionMode.Message;

                        SendMessage(namedPipeClient, message);

                        return _jsonReader.Read<MessageInfo>(namedPipeClient);
                    }

                    return null;
                }
            });
        }

        private void SendMessage(NamedPipeClientStream namedPipeClient, string message)
        {
            byte[] buffer = Encoding.UTF8.GetBytes(message);
            namedPipeClient.Write(buffer, 0, buffer.Length);
        }
    }
}
