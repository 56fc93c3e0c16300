// Stand-in for the LorneTix request runner, the program that the connector config's RequestRunnerPath names
// and that runs the connector's PowerShell scripts for one request. The service starts it with
//   {pipeName} {logLevel} "{connectorName}" {timeoutMin} {logSize} "{dir}" {requestGUID} "{operation}"
// and it serves one request on that pipe with IPCommunicator's PipesServer. It runs no script: it answers a
// PowerShellExecutionResult worked out from the request, whose attributes come back as the result objects;
// a request with no operation in its header, or whose data is not JSON, gets an error message instead.
using System;
using IPCommunicator;
using IPCommunicator.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SharedModels;

namespace RequestRunner
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var server = new PipesServer(new IPCJsonReader(new IPCStringReader()));
            server.StartSingleListener(args[0], request => JsonConvert.SerializeObject(Run(request)))
                .Wait(TimeSpan.FromMinutes(int.Parse(args[3])));
        }

        private static PowerShellExecutionResult Run(MessageInfo request)
        {
            var result = new PowerShellExecutionResult();
            try
            {
                var header = JsonConvert.DeserializeObject<IPHeaderParams>(request.Header);
                var data = JObject.Parse(request.Data);

                if (string.IsNullOrWhiteSpace(header?.ConnectorOperation))
                {
                    result.ErrorMessages.Add("The request names no operation to run");
                }
                else if (data["attributes"] is JArray attributes)
                {
                    result.Objects.AddRange(attributes);
                }
            }
            catch (JsonException e)
            {
                result.ErrorMessages.Add($"The request cannot be read: {e.Message}");
            }

            return result;
        }
    }
}
