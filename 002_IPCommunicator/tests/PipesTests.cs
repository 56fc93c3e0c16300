/*
 * Exercises a named-pipe request and response pair. A client sends a MessageInfo and waits up to a
 * timeout for a server, and a single-listener server answers through a handler whose string
 * becomes the response Data. Each test uses a fresh GUID-based pipe name so that tests never share
 * a pipe.
 */
using IPCommunicator.Models;
using System;
using System.Threading.Tasks;
using Xunit;

namespace IPCommunicator.Tests
{
    public class PipesTests
    {
        private static PipesServer NewServer() => new PipesServer(new IPCJsonReader(new IPCStringReader()));
        private static PipesClient NewClient() => new PipesClient(new IPCJsonReader(new IPCStringReader()));
        private static string NewPipeName() => "ipc-test-" + Guid.NewGuid().ToString("N");
        /// <summary>
        /// Assert.Throws sees the exception only if the call itself raises it synchronously, not if
        /// it is stored in a returned task.
        /// </summary>
        private static string ParamOf(Action call) => Assert.Throws<ArgumentNullException>(call).ParamName; // thrown before any task starts

        [Fact]
        public async Task RoundTrip_ClientGetsHandlersDataWithRequestsHeader_EvenWhenServerStartsLater()
        {
            string pipeName = NewPipeName();
            // Ten thousand 'a' characters plus a non-ASCII 'ü' make the payload long and
            // multi-byte, so the round trip has to keep the whole text and its encoding.
            var request = new MessageInfo { Header = "header-1", Data = new string('a', 10000) + "ü" };

            Task<MessageInfo> client = NewClient().RequestProcessing(request, TimeSpan.FromSeconds(10), pipeName);
            // The client starts 500 ms before the server, so it has to wait for the pipe to appear
            // rather than fail at once.
            await Task.Delay(500);
            Task server = NewServer().StartSingleListener(pipeName, m => m.Data.ToUpperInvariant());

            MessageInfo response = await client;
            await server;

            Assert.Equal(request.Data.ToUpperInvariant(), response.Data);
            // The handler returns only a string, so this expected header shows that the response
            // carries the request's header.
            Assert.Equal("header-1", response.Header);
        }

        [Fact]
        public async Task RequestProcessing_NoServerWithinTimeout_ReturnsNull()
        {
            MessageInfo response = await NewClient().RequestProcessing(new MessageInfo { Data = "x" }, TimeSpan.FromMilliseconds(300), NewPipeName());

            Assert.Null(response);
        }

        [Fact]
        public void ArgumentChecks_ThrowArgumentNullException()
        {
            var message = new MessageInfo();
            Func<MessageInfo, string> handler = m => m.Data;

            Assert.Equal("pipeName", ParamOf(() => NewClient().RequestProcessing(message, TimeSpan.FromSeconds(1), null)));
            Assert.Equal("pipeName", ParamOf(() => NewClient().RequestProcessing(message, TimeSpan.FromSeconds(1), "")));
            Assert.Equal("messageInfo", ParamOf(() => NewClient().RequestProcessing(null, TimeSpan.FromSeconds(1), "p")));
            Assert.Equal("pipeName", ParamOf(() => NewServer().StartSingleListener(null, handler)));
            Assert.Equal("pipeName", ParamOf(() => NewServer().StartSingleListener(" ", handler)));
            Assert.Equal("handleRequestFunction", ParamOf(() => NewServer().StartSingleListener("p", null)));
        }
    }
}
