/*
 * Builds the connection context for one set of parameters. It always creates the main worker and
 * adds a broadcast worker only when the receive queue is not marked urgent.
 */
using NetConnectors.Communication.Interfaces;
using RabbitMQOperator.Entities;
using System;

namespace NetConnectors.Communication
{
    internal class RabbitMQContextBuilder : IRabbitMQContextBuilder
    {
        private readonly IRabbitMQWorkerBuilder _rabbitMQWorkerBuilder;
        private readonly IRabbitMQWorkerBroadcastBuilder _rabbitMQWorkerBroadcastBuilder;

        public RabbitMQContextBuilder(IRabbitMQWorkerBuilder rabbitMQWorkerBuilder, IRabbitMQWorkerBroadcastBuilder rabbitMQWorkerBroadcastBuilder)
        {
            _rabbitMQWorkerBuilder = rabbitMQWorkerBuilder ?? throw new ArgumentNullException(nameof(rabbitMQWorkerBuilder), "RabbitMQ Worker Builder cannot be null.");
            _rabbitMQWorkerBroadcastBuilder = rabbitMQWorkerBroadcastBuilder ?? throw new ArgumentNullException(nameof(rabbitMQWorkerBroadcastBuilder), "RabbitMQ Worker Broadcast Builder cannot be null.");
        }
        public IRabbitMQConnectionContext Build(RabbitMQConnectionParams connectionParams)
        {
            if (connectionParams == null)
            {
                throw new ArgumentNullException(nameof(connectionParams), "RabbitMQConnectionParams cannot be null.");
            }
            var brokerWorker = _rabbitMQWorkerBuilder.Build(connectionParams);
            IRabbitMQWorker broadcastWorker = null;
            // A case-insensitive prefix test. "URGENT_orders" and "urgent_orders" get no broadcast
            // worker, so the context holds null, while "orders" gets one. ReceiveQueueName must be
            // non-null here.
            if (!connectionParams.ReceiveQueueName.StartsWith("URGENT_", StringComparison.OrdinalIgnoreCase))
            {
                broadcastWorker = _rabbitMQWorkerBroadcastBuilder.Build(connectionParams);
            }
            return new RabbitMQConnectionContext(brokerWorker, broadcastWorker);
        }
    }
}
