/*
 * Integration tests that start the connector service in-process and drive it through a local
 * RabbitMQ broker. Each test rewrites the service's config file with a connector name and queues
 * built from a short id, and starts the service through a subclass. It then publishes requests or
 * broadcasts on its own channel and polls the answer queues. rabbitmqctl runs as a process to list
 * or close connections and to read unacknowledged counts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Autofac;
using NetConnectors.Communication.Interfaces;
using Newtonsoft.Json.Linq;
using RabbitMQ.Client;
using Broadcast = RabbitMQOperator.Communication.Constants;
using SharedModels.Helpers;
using Xunit;

namespace NetConnectors.Tests
{
    /// <summary>
    /// Runs the service through its own start, with the shipped config pointed at test queues,
    /// the request runner stand-in and the local broker
    /// </summary>
    public class ConnectorServiceTests : IDisposable
    {
        /// <summary>
        /// Subclasses the service only to reach its protected OnStart and OnStop; null is passed
        /// for the start arguments.
        /// </summary>
        private class TestConnectorService : ConnectorService
        {
            public void Start() => OnStart(null);

            public void Stop() => OnStop();
        }

        /// <summary>
        /// Eight hex characters of a GUID keep queue names, connector name and managed system ids
        /// unique to each test instance.
        /// </summary>
        private readonly string _id = Guid.NewGuid().ToString("N").Substring(0, 8);
        private readonly IConnection _connection = new ConnectionFactory { HostName = "localhost" }.CreateConnection();
        private readonly IModel _channel;
        private readonly List<string> _queues = new List<string>();
        private TestConnectorService _service;

        public ConnectorServiceTests()
        {
            // Mono adds pool threads slowly, while the service blocks pool threads on broker work the way .NET Framework allows
            ThreadPool.SetMinThreads(16, 16);
            _channel = _connection.CreateModel();
            // Declared here so the queue exists before any answer is published, because the broker
            // drops messages routed to a queue that does not exist.
            _channel.QueueDeclare(Broadcast.BroadcastResponseQueueName, true, false, false, null);
        }

        private string ConnectorName => "tests-" + _id;

        [Fact]
        public void ValidDataRequestIsAnsweredWithRunnerObjectsAndAcked()
        {
            var queue = StartService();

            // A valid request with the CREATE operation header. The answer goes to the queue's
            // '.responses' companion named in the config.
            Publish(queue, DataRequest("r-1"), "CREATE");

            var response = Receive(queue + ".responses");
            Assert.Equal("r-1", (string)response["requestID"]);
            Assert.Equal("CREATE", (string)response["operation"]);
            Assert.Equal("SUCCESS", (string)response["status"]);
            Assert.Equal("alice", (string)response["objects"][0]["identityValue"]);

            // A request with no operation is run, and the runner's error comes back
            Publish(queue, DataRequest("r-2"), null);
            response = Receive(queue + ".responses");
            Assert.Equal("FAILURE", (string)response["status"]);
            Assert.Equal("The request names no operation to run", (string)response["errorMessages"][0]);

            AssertAcked(queue);
        }

        [Fact]
        public void InvalidDataRequestIsAnsweredWithValidationErrorAndAcked()
        {
            var queue = StartService();

            // The attribute's metaData lacks a requestID, so the service answers FAILURE with the
            // validation message instead of running the request.
            Publish(queue, "{\"id\":\"1\",\"attributes\":[{\"metaData\":{\"managedSystemId\":\"ms-1\"}}]}", "CREATE");

            var response = Receive(queue + ".responses");
            Assert.Equal("FAILURE", (string)response["status"]);
            Assert.StartsWith("The 'requestID' property not exist", (string)response["errorMessages"][0]);
            AssertAcked(queue);
        }

        [Fact]
        public void RequestIsNAckedWhenRunnerCannotStart()
        {
            // With a runner path the service cannot start, the request is expected to be NAcked
            // back to its queue with no answer.
            var queue = StartService(runnerPath: "missing/RequestRunner.exe");

            Publish(queue, DataRequest("r-3"), "CREATE");
            Thread.Sleep(1000);

            StopService();
            // Once the service stops, the requeued message counts as ready again, so the queue
            // holds exactly one.
            Assert.Equal(1u, _channel.QueueDeclarePassive(queue).MessageCount);
            Assert.Null(_channel.BasicGet(queue + ".responses", true));
        }

        [Fact]
        public void HealthcheckBroadcastsAreAnswered()
        {
            StartService();

            // Healthchecks go through the fanout exchange with the TESTCONNECTION operation, and
            // the id under 'object' is matched against the answer's managedSystemId.
            PublishBroadcast($"{{\"object\":{{\"id\":\"{_id}-ok\",\"connectorId\":\"c-1\"}}}}", "TESTCONNECTION");
            Assert.Equal("Ok", (string)ReceiveBroadcastAnswer(_id + "-ok")["status"]);

            PublishBroadcast($"{{\"object\":{{\"id\":\"{_id}-bad\"}}}}", "TESTCONNECTION");
            var answer = ReceiveBroadcastAnswer(_id + "-bad");
            Assert.Equal("Error", (string)answer["status"]);
            Assert.Contains("connectorId is null", (string)answer["lastError"]);
        }

        [Fact]
        public void DisabledHealthcheckIsAnsweredOkWithoutRunner()
        {
            // With healthchecks disabled, the answer must be Ok even though the runner cannot
            // start, which shows that no runner is used.
            StartService(runnerPath: "missing/RequestRunner.exe", disableHealthcheck: true);

            PublishBroadcast($"{{\"object\":{{\"id\":\"{_id}\",\"connectorId\":\"c-1\"}}}}", "TESTCONNECTION");

            Assert.Equal("Ok", (string)ReceiveBroadcastAnswer(_id)["status"]);
        }

        [Fact]
        public void CheckConnectionRecoversAfterBrokerClosesConnections()
        {
            var queue = StartService();

            // Finds the service's connections by the connector name in their client properties and
            // closes each one by the pid in the first tab-separated column.
            foreach (var line in Rabbitmqctl("-q --no-table-headers list_connections pid client_properties").Where(l => l.Contains(ConnectorName)))
            {
                Rabbitmqctl($"close_connection \"{line.Split('\t')[0]}\" tests");
            }
            WaitFor(() => _channel.ConsumerCount(queue) == 0);

            // The manager is resolved from the service's container and asked to check the
            // connection. The request below then shows that consuming has resumed.
            _service._container.Resolve<IRabbitMQManager>().CheckConnection();

            Publish(queue, DataRequest("r-4"), "CREATE");
            Assert.Equal("r-4", (string)Receive(queue + ".responses")["requestID"]);
        }

        [Fact]
        public void QueuesFollowConfigFile()
        {
            var first = StartService();
            var second = Queue("second");

            // Adding a second queue to the running service's config file is expected to start a
            // consumer on it.
            WriteConfig("RequestRunner.exe", false, first, second);
            WaitFor(() => _channel.ConsumerCount(second) == 1);

            // Dropping the first queue stops its consumer and leaves exactly one consumer on the
            // second.
            WriteConfig("RequestRunner.exe", false, second);
            WaitFor(() => _channel.ConsumerCount(first) == 0);
            Assert.Equal(1u, _channel.ConsumerCount(second));
        }

        public void Dispose()
        {
            // Stops the service first, so its consumers are gone before the queues are deleted.
            StopService();
            foreach (var queue in _queues)
            {
                _channel.QueueDelete(queue);
                _channel.QueueDelete(queue + ".responses");
            }

            _channel.Dispose();
            _connection.Dispose();
        }

        /// <summary>
        /// Writes a config with one request queue before starting, so the service reads it on
        /// start. Returns that queue's name.
        /// </summary>
        private string StartService(string runnerPath = "RequestRunner.exe", bool disableHealthcheck = false)
        {
            var queue = Queue("requests");
            WriteConfig(runnerPath, disableHealthcheck, queue);
            _service = new TestConnectorService();
            _service.Start();
            return queue;
        }

        private void StopService()
        {
            _service?.Stop();
            _service = null;
        }

        private string Queue(string name)
        {
            // Names take the form tests.<id>.<name>. Each is declared durable together with its
            // '.responses' queue and recorded for deletion.
            var queue = $"tests.{_id}.{name}";
            _queues.Add(queue);
            _channel.QueueDeclare(queue, true, false, false, null);
            _channel.QueueDeclare(queue + ".responses", true, false, false, null);
            return queue;
        }

        private void WriteConfig(string runnerPath, bool disableHealthcheck, params string[] queues)
        {
            // Starts from the config file beside the program and overwrites only the name, runner
            // path, healthcheck switch and queue list, keeping all other settings.
            var config = JObject.Parse(File.ReadAllText(ConfigHelper.GetPath()));
            config["ConnectorName"] = ConnectorName;
            config["RequestRunnerPath"] = runnerPath;
            config["DisableManSysHealthcheckRequests"] = disableHealthcheck;
            config["RabbitMQQueues"] = new JArray(queues.Select(queue => new JObject
            {
                ["RabbitMQReceiveQueue"] = queue,
                ["RabbitMQResponseQueue"] = queue + ".responses"
            }));
            File.WriteAllText(ConfigHelper.GetPath(), config.ToString());
        }

        private static string DataRequest(string requestId)
        {
            // One attribute with identity, type USER and a metaData holding the requestID and
            // managedSystemId, written with the doubled braces an interpolated string needs.
            return $"{{\"id\":\"1\",\"attributes\":[{{\"identityValue\":\"alice\",\"type\":\"USER\",\"metaData\":{{\"requestID\":\"{requestId}\",\"managedSystemId\":\"ms-1\"}}}}]}}";
        }

        private void Publish(string queue, string body, string operation)
        {
            var properties = _channel.CreateBasicProperties();
            properties.ReplyTo = "tests.replies";
            properties.CorrelationId = "correlation-1";
            if (operation != null)
            {
                properties.Headers = new Dictionary<string, object> { ["operation"] = operation };
            }

            _channel.BasicPublish(string.Empty, queue, properties, Encoding.UTF8.GetBytes(body));
        }

        private void PublishBroadcast(string body, string operation)
        {
            var properties = _channel.CreateBasicProperties();
            properties.Headers = new Dictionary<string, object> { ["operation"] = operation };
            // The routing key is empty because a fanout exchange ignores it and copies the message
            // to every bound queue.
            _channel.BasicPublish(Broadcast.BroadcastExchangeName, string.Empty, properties, Encoding.UTF8.GetBytes(body));
        }

        private JObject Receive(string queue)
        {
            BasicGetResult result = null;
            // Polls an autoAck BasicGet until a message arrives, so the received message is
            // removed from the queue.
            WaitFor(() => (result = _channel.BasicGet(queue, true)) != null);
            return JObject.Parse(Encoding.UTF8.GetString(result.Body.ToArray()));
        }

        private JObject ReceiveBroadcastAnswer(string managedSystemId)
        {
            JObject answer = null;
            // Answers whose managedSystemId differs are taken off the queue and dropped until the
            // matching one appears.
            WaitFor(() =>
            {
                var result = _channel.BasicGet(Broadcast.BroadcastResponseQueueName, true);
                answer = result == null ? null : JObject.Parse(Encoding.UTF8.GetString(result.Body.ToArray()));
                return (string)answer?["managedSystemId"] == managedSystemId;
            });
            return answer;
        }

        private static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), "Timed out");
                Thread.Sleep(100);
            }
        }

        private void AssertAcked(string queue)
        {
            // Contains runs on the array of output lines, so one line must equal exactly the queue
            // name, a tab and 0, meaning nothing is still held unacked.
            WaitFor(() => Rabbitmqctl("-q --no-table-headers list_queues name messages_unacknowledged").Contains(queue + "\t0"));
            // With nothing unacked and nothing ready, the request was acked rather than left on
            // the queue or requeued.
            Assert.Equal(0u, _channel.QueueDeclarePassive(queue).MessageCount);
        }

        private static string[] Rabbitmqctl(string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo("rabbitmqctl", arguments) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                // Reads all output before WaitForExit, so a full pipe buffer cannot stall the
                // child process.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output.Split('\n');
            }
        }
    }
}
