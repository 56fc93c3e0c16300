/*
 * Creates a new RabbitMQ broadcast sender for each set of connection parameters passed in, handing
 * it the log manager supplied at construction. The constructor throws if that log manager is null.
 */
using LogCmdlet.API.Interfaces;
using NetConnectors.Communication.Interfaces;
using RabbitMQOperator.Communication;
using RabbitMQOperator.Entities;
using RabbitMQOperator.Interfaces;
using System;

namespace NetConnectors.Communication
{
    internal class RabbitMQBroadcastSenderCreator : IRabbitMQBroadcastSenderCreator
    {
        private ILogManager _logManager;

        public RabbitMQBroadcastSenderCreator(ILogManager logManager)
        {
            _logManager = logManager ??
                          throw new ArgumentNullException(nameof(logManager),
                              "ILogManager cannot be null at RabbitMQ manager initialization");
        }

        public ISender CreateSender(RabbitMQConnectionParams connectionParams)
        {
            return new RabbitMQBroadcastSender(connectionParams, _logManager);
        }
    }
}
