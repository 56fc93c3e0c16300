/*
 * Base for senders bound to one queue name and one set of queue arguments, which subclasses
 * choose. The first SendRequest opens a connection and channel and declares the queue durable.
 * Every call then publishes a persistent JSON message through the default exchange. One lock
 * covers lazy setup, publishing and Dispose.
 */
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using LogCmdlet.API.Interfaces;
using RabbitMQ.Client;
using RabbitMQOperator.Entities;
using RabbitMQOperator.Interfaces;
using SharedModels.Enums;

namespace RabbitMQOperator.Communication
{
    /// <summary>
    /// Publishes each message to one durable queue, over a connection opened at the first message
    /// </summary>
    public abstract class RabbitMQSender : ISender
    {
        private readonly RabbitMQConnectionParams _connectionParams;
        private readonly ILogManager _logManager;
        private readonly string _queueName;
        private readonly IDictionary<string, object> _queueArguments;
        private IConnection _connection;
        /// <summary>
        /// A channel is not meant for concurrent publishing, so this lock serializes sends. It also
        /// keeps two first calls from opening two connections.
        /// </summary>
        private readonly object _lock = new object();
        private IModel _channel;

        protected RabbitMQSender(RabbitMQConnectionParams connectionParams, ILogManager logManager, string queueName, IDictionary<string, object> queueArguments)
        {
            _connectionParams = connectionParams;
            _logManager = logManager;
            _queueName = queueName;
            _queueArguments = queueArguments;
        }

        public Task SendRequest(string message)
        {
            lock (_lock)
            {
                // A null channel also follows Dispose, so sending after Dispose opens a fresh
                // connection.
                if (_channel == null)
                {
                    _connection = RabbitMQConnectionFactory.Create(_connectionParams);
                    _channel = _connection.CreateModel();
                    // The broker accepts a repeated declaration only when its durability and
                    // arguments match the existing queue. The arguments must therefore match those
                    // used wherever else this queue is declared.
                    _channel.QueueDeclare(_queueName, durable: true, exclusive: false, autoDelete: false, arguments: _queueArguments);
                }

                var properties = _channel.CreateBasicProperties();
                properties.Persistent = true;
                properties.ContentType = "application/json";
                // An empty exchange name is the default exchange, which routes straight to the
                // queue with the given name.
                _channel.BasicPublish(string.Empty, _queueName, properties, Encoding.UTF8.GetBytes(message));
                _logManager?.WriteDBLog((int)LogLevel.Debug, $"Message sent to '{_queueName}'", GetType().Name);
            }

            // Publishing is synchronous, so an already completed task is returned.
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            lock (_lock)
            {
                _channel?.Dispose();
                _connection?.Dispose();
                // Clearing both fields lets a later SendRequest rebuild them.
                _channel = null;
                _connection = null;
            }
        }
    }
}
