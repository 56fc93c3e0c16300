/*
 * Factory that creates a RabbitMQBroadcastWorker for each call to Build, all sharing one
 * dependency container, which must not be null.
 */
using System;
using Autofac;
using NetConnectors.Communication.Interfaces;
using RabbitMQOperator.Entities;

namespace NetConnectors.Communication
{
    internal class RabbitMQWorkerBroadcastBuilder :
        IRabbitMQWorkerBroadcastBuilder
    {
        private IContainer _container;
        public RabbitMQWorkerBroadcastBuilder(IContainer container)
        {
            _container = container ??
                throw new ArgumentNullException(
                nameof(container),
                "Container cannot be null at RabbitMQ worker broadcast builder initialization");
        }
        /// <summary>
        /// Nothing is cached; every call returns a new worker for the given parameters.
        /// </summary>
        public IRabbitMQWorker Build(RabbitMQConnectionParams connectionParams)
        {
            return new RabbitMQBroadcastWorker(_container, connectionParams);
        }
    }
}
