/*
 * Runs the receiver, the data sender and the response builder against a local broker. The test
 * keeps a connection and channel of its own to publish, inspect and delete queues. Every queue
 * name is GUID-based and recorded, so Dispose can delete each queue a test made.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using LogCmdlet.API;
using Newtonsoft.Json.Linq;
using RabbitMQ.Client;
using RabbitMQOperator.Communication;
using RabbitMQOperator.Communication.Enums;
using RabbitMQOperator.Entities;
using RabbitMQOperator.Workers;
using SharedModels;
using SharedModels.Entities;
using Xunit;

namespace Libraries.Tests
{
    /// <summary>
    /// Receiver and sender against the local RabbitMQ broker (localhost:5672, guest/guest)
    /// </summary>
    public class RabbitMQOperatorTests : IDisposable
    {
        private readonly IConnection _connection;
        private readonly IModel _channel;
        private readonly List<string> _queues = new List<string>();
        /// <summary>
        /// Minimum level 0 lets every record through to the recording providers.
        /// </summary>
        private readonly LogManager _logManager = new LogManager(0, new RecordingEventLog(), new RecordingLog());

        public RabbitMQOperatorTests()
        {
            _connection = new ConnectionFactory { HostName = "localhost", Port = 5672, UserName = "guest", Password = "guest" }.CreateConnection();
            _channel = _connection.CreateModel();
        }

        /// <summary>
        /// Deletes every recorded queue first, because the deletes need the channel that is closed
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            foreach (var queue in _queues)
            {
                _channel.QueueDelete(queue);
            }
            _channel.Dispose();
            _connection.Dispose();
        }

        private string NewQueueName()
        {
            var queue = "libtests." + Guid.NewGuid().ToString("N");
            _queues.Add(queue);
            return queue;
        }

        /// <summary>
        /// The receive queue is only named here; the receiver's RunAsync declares it before the
        /// publish. Concurrency 1 gives a prefetch of one, so redeliveries arrive one at a time.
        /// </summary>
        private RabbitMQConnectionParams NewParams() => new RabbitMQConnectionParams
        {
            BrokerHost = "localhost",
            Port = 5672,
            UserName = "guest",
            Password = "guest",
            VirtualHost = "/",
            IsRabbitMQEnabled = true,
            ReceiveQueueName = NewQueueName(),
            Concurrency = 1
        };

        [Fact]
        public async Task Receiver_DeliversMessageWithProperties_NAckOrThrowingHandlerRedelivers_AckRemoves()
        {
            var connectionParams = NewParams();
            var deliveries = new List<ReceiveMessageArgs>();
            // RunContinuationsAsynchronously keeps the awaiting test from resuming on the
            // consumer's thread inside the handler.
            var acked = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var receiver = new RabbitMQReceiver(connectionParams, CommunicationType.Response, _logManager);
            // The first delivery is NAcked and the second throws before settling, and both requeue
            // the message. So the same message arrives three times, and the third Ack removes it.
            receiver.OnRequestReceived += (s, e) =>
            {
                deliveries.Add(e);
                if (deliveries.Count == 1)
                {
                    e.NAck();
                }
                else if (deliveries.Count == 2)
                {
                    throw new InvalidOperationException("handler failed before settling the message");
                }
                else
                {
                    e.Ack();
                    acked.TrySetResult(true);
                }
            };

            await receiver.RunAsync();
            var properties = _channel.CreateBasicProperties();
            properties.ReplyTo = "reply.queue";
            properties.CorrelationId = "corr-1";
            properties.Type = "type-1";
            properties.Headers = new Dictionary<string, object> { ["operation"] = "SEARCH" };
            _channel.BasicPublish(string.Empty, connectionParams.ReceiveQueueName, properties, Encoding.UTF8.GetBytes(@"{""name"":""Zoë""}"));

            // WhenAny against a 10-second delay acts as a timeout; if the delay finishes first,
            // Assert.Same fails.
            Assert.Same(acked.Task, await Task.WhenAny(acked.Task, Task.Delay(TimeSpan.FromSeconds(10))));
            await receiver.DisconnectAsync();
            await receiver.DisposeAsync();

            // Every delivery carries the same body, reply-to, correlation id, type and operation
            // header, so redelivery keeps all the properties.
            Assert.Equal(3, deliveries.Count);
            foreach (var e in deliveries)
            {
                Assert.Equal(@"{""name"":""Zoë""}", e.Message);
                Assert.Equal("reply.queue", e.ReplyToUrl);
                Assert.Equal("corr-1", e.CorrelationId);
                Assert.Equal("type-1", e.TypeId);
                Assert.Equal("SEARCH", e.Operation);
            }
            // QueueDeclarePassive fails if the queue is gone, and a zero MessageCount shows that
            // the acked message has left the queue.
            Assert.Equal(0u, _channel.QueueDeclarePassive(connectionParams.ReceiveQueueName).MessageCount);
        }

        [Fact]
        public async Task DataSender_SendsMessageToResponseQueue()
        {
            var connectionParams = NewParams();
            connectionParams.ResponseQueueName = NewQueueName();

            // The message is read only after the sender is disposed, so it has to be on the
            // response queue by then.
            using (var sender = new RabbitMQDataSender(connectionParams, _logManager))
            {
                await sender.SendRequest(@"{""status"":""SUCCESS""}");
            }

            // BasicGet with autoAck true removes the message; a null result would mean nothing
            // arrived.
            var message = _channel.BasicGet(connectionParams.ResponseQueueName, true);
            Assert.NotNull(message);
            Assert.Equal(@"{""status"":""SUCCESS""}", Encoding.UTF8.GetString(message.Body.ToArray()));
        }

        [Fact]
        public void ResponseBuilder_SplitsObjectsIntoBatches_WithRequestOperationAndStatus()
        {
            var requestParams = new RequestParams.RequestParamsBuilder().SetRequestId("req-1").Build();
            // Local helper that builds responses for the integers 1 to objectCount plus the given
            // errors, then parses each JSON string for the checks.
            List<JObject> Build(uint batchSize, int objectCount, params string[] errors) =>
                new ResponseBuilder(_logManager, batchSize)
                    .Build(new PowerShellExecutionResult { Objects = Enumerable.Range(1, objectCount).Cast<object>().ToList(), ErrorMessages = errors.ToList() },
                        requestParams, "SEARCH")
                    .Select(JObject.Parse).ToList();

            // Batch size 2 over 5 objects gives 3 messages holding 2, 2 and 1 objects in their
            // original order, each tagged with the request id, operation and success status.
            var batches = Build(2, 5);
            Assert.Equal(new[] { 2, 2, 1 }, batches.Select(m => ((JArray)m["objects"]).Count));
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, batches.SelectMany(m => m["objects"].Values<int>()));
            Assert.All(batches, m =>
            {
                Assert.Equal("req-1", (string)m["requestID"]);
                Assert.Equal("SEARCH", (string)m["operation"]);
                Assert.Equal(ResponseBuilder.SuccessStatus, (string)m["status"]);
            });

            // Errors with no objects give a single failure message that carries the errors and an
            // empty objects array.
            var failure = Assert.Single(Build(2, 0, "runner failed"));
            Assert.Equal(ResponseBuilder.FailureStatus, (string)failure["status"]);
            Assert.Equal(new[] { "runner failed" }, failure["errorMessages"].Values<string>());
            Assert.Empty(failure["objects"]);

            // Batch size 0: no batching, and still one message when there are no objects
            Assert.Equal(5, ((JArray)Assert.Single(Build(0, 5))["objects"]).Count);
            Assert.Empty(Assert.Single(Build(0, 0))["objects"]);
        }
    }
}
