/*
 * Connects to RabbitMQ, consumes one queue and raises OnRequestReceived for each delivery, passing
 * callbacks that ack or requeue it. RunAsync keeps the connection and channel in fields. By
 * communication type, it either binds a server-named queue to the fanout broadcast exchange or
 * declares the connector's durable receive queue with a prefetch limit, and then starts a
 * manual-ack consumer. IsOpen needs both the connection and the channel open. DisconnectAsync
 * closes them and DisposeAsync disposes them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using LogCmdlet.API.Interfaces;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using RabbitMQOperator.Communication.Enums;
using RabbitMQOperator.Entities;
using RabbitMQOperator.Interfaces;
using SharedModels.Enums;

namespace RabbitMQOperator.Communication
{
    /// <summary>
    /// Consumes the connector's data queue (Response) or the healthcheck broadcast (Request)
    /// </summary>
    public class RabbitMQReceiver : IReceiver<ReceiveMessageArgs>
    {
        private readonly RabbitMQConnectionParams _connectionParams;
        private readonly CommunicationType _communicationType;
        private readonly ILogManager _logManager;
        private IConnection _connection;
        private IModel _channel;

        public event EventHandler<ReceiveMessageArgs> OnRequestReceived;
        public event EventHandler<string> OnError;
        public event EventHandler<string> OnInfo;

        public RabbitMQReceiver(RabbitMQConnectionParams connectionParams, CommunicationType communicationType, ILogManager logManager)
        {
            _connectionParams = connectionParams ?? throw new ArgumentNullException(nameof(connectionParams));
            _communicationType = communicationType;
            _logManager = logManager;
        }

        public bool IsOpen => _connection?.IsOpen == true && _channel?.IsOpen == true;

        public Task RunAsync()
        {
            _connection = RabbitMQConnectionFactory.Create(_connectionParams);
            _connection.ConnectionShutdown += (sender, e) => OnInfo?.Invoke(this, $"Connection closed: {e.ReplyCode} {e.ReplyText}");
            _connection.CallbackException += (sender, e) => OnError?.Invoke(this, e.Exception.ToString());
            _channel = _connection.CreateModel();

            string queueName;
            if (_communicationType == CommunicationType.Request)
            {
                _channel.ExchangeDeclare(Constants.BroadcastExchangeName, ExchangeType.Fanout, durable: true);
                // The parameterless QueueDeclare makes a server-named queue that is exclusive and
                // auto-deleted, so each receiver gets its own copy of every broadcast.
                queueName = _channel.QueueDeclare().QueueName;
                _channel.QueueBind(queueName, Constants.BroadcastExchangeName, string.Empty);
            }
            else
            {
                // If the arguments differ from those of an existing queue with this name, the
                // broker closes the channel with a precondition error. The data sender therefore
                // uses the same GetQueueArguments.
                queueName = _channel.QueueDeclare(_connectionParams.ReceiveQueueName, durable: true, exclusive: false,
                    autoDelete: false, arguments: GetQueueArguments(_connectionParams)).QueueName;
                // BasicQos caps unacknowledged deliveries per consumer at Concurrency. With 1, the
                // next message waits until the current one is acked or nacked. The broadcast queue
                // gets no such limit.
                _channel.BasicQos(0, _connectionParams.Concurrency, false);
            }

            var consumer = new EventingBasicConsumer(_channel);
            consumer.Received += Consumer_Received;
            consumer.Shutdown += (sender, e) => OnInfo?.Invoke(this, $"Consumer of '{queueName}' stopped: {e.ReplyText}");
            // With autoAck false, every message stays unacknowledged until the handler's Ack or
            // NAck, or the catch below, settles it.
            _channel.BasicConsume(queueName, autoAck: false, consumer: consumer);

            OnInfo?.Invoke(this, $"Consuming '{queueName}' at '{_connectionParams.BrokerHost}'");
            return Task.CompletedTask;
        }

        public Task DisconnectAsync()
        {
            _channel?.Close();
            _connection?.Close();
            return Task.CompletedTask;
        }

        public ValueTask DisposeAsync()
        {
            _channel?.Dispose();
            _connection?.Dispose();
            _channel = null;
            _connection = null;
            return default;
        }

        /// <summary>
        /// x-queue-type of the connector's queues, when the config names one
        /// </summary>
        internal static IDictionary<string, object> GetQueueArguments(RabbitMQConnectionParams connectionParams)
        {
            // Returns null when QueueType is null or empty, so the queue is declared without
            // x-queue-type and the broker's default type applies.
            return string.IsNullOrEmpty(connectionParams.QueueType)
                ? null
                : new Dictionary<string, object> { ["x-queue-type"] = connectionParams.QueueType };
        }

        private void Consumer_Received(object sender, BasicDeliverEventArgs e)
        {
            // Takes the channel from the consumer that raised the event, so the ack goes back on
            // the channel the delivery came on.
            var channel = ((IBasicConsumer)sender).Model;
            var properties = e.BasicProperties;
            object operation = null;
            properties.Headers?.TryGetValue(Constants.OperationHeader, out operation);

            _logManager?.WriteDBLog((int)LogLevel.Debug, $"Message {e.DeliveryTag} received from '{e.RoutingKey}'", nameof(RabbitMQReceiver));

            // Either callback sets this flag, so the catch can tell whether the handler settled
            // the delivery before it threw.
            var settled = false;
            try
            {
                // The body is decoded as UTF-8. String header values, which the .NET client
                // delivers as byte arrays, are decoded the same way, and other values fall back to
                // ToString. Ack settles only this delivery, and NAck requeues it for redelivery.
                OnRequestReceived?.Invoke(this, new ReceiveMessageArgs(
                    Encoding.UTF8.GetString(e.Body.ToArray()),
                    properties.ReplyTo,
                    properties.Type,
                    properties.CorrelationId,
                    operation is byte[] bytes ? Encoding.UTF8.GetString(bytes) : operation?.ToString(),
                    () => { settled = true; channel.BasicAck(e.DeliveryTag, false); },
                    () => { settled = true; channel.BasicNack(e.DeliveryTag, false, true); }));
            }
            catch (Exception exception)
            {
                // The exception is reported through OnError and not rethrown, which keeps it out
                // of the consumer's dispatch.
                OnError?.Invoke(this, exception.ToString());
                // A handler that failed before settling the message puts it back, as its NAck would
                if (!settled)
                {
                    channel.BasicNack(e.DeliveryTag, false, true);
                }
            }
        }
    }
}
