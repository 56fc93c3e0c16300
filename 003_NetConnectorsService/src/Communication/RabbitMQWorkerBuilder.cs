/*
 * Factory that creates a RabbitMQDataWorker for each call to Build, all sharing one dependency
 * container, which must not be null.
 */
using Autofac;
using LogCmdlet.API.Interfaces;
using NetConnectors.Communication.Interfaces;
using RabbitMQOperator.Entities;
using System;

namespace NetConnectors.Communication
{
    internal class RabbitMQWorkerBuilder : IRabbitMQWorkerBuilder
    {
        private IContainer _container;
        public RabbitMQWorkerBuilder(IContainer container)
        {
            _container = container ??
                throw new ArgumentNullException(
                nameof(container),
                "Container cannot be null at RabbitMQ worker builder initialization");
        }
        /// <summary>
        /// Nothing is cached; every call returns a new worker, which validates its own arguments.
        /// </summary>
        public IRabbitMQWorker Build(RabbitMQConnectionParams connectionParams)
        {
            return new RabbitMQDataWorker(_container, connectionParams);
        }
    }
}
