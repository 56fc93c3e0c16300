/*
 * Builds a new RabbitMQ receiver in Response communication mode on every call, passing it the log
 * manager given at construction, which must not be null. DataBroadcastReceiverCreator does the
 * same for Request mode.
 */
using System;
using LogCmdlet.API.Interfaces;
using NetConnectors.Communication.Interfaces;
using RabbitMQOperator.Communication;
using RabbitMQOperator.Communication.Enums;
using RabbitMQOperator.Entities;
using RabbitMQOperator.Interfaces;

namespace NetConnectors.Communication
{
    internal class DataReceiverCreator : IDataReceiverCreator
    {
        private ILogManager _logManager;

        public DataReceiverCreator(ILogManager logManager)
        {
            _logManager = logManager ??
                          throw new ArgumentNullException(nameof(logManager),
                          "ILogManager cannot be null at RabbitMQ manager initialization");
        }

        public IReceiver<ReceiveMessageArgs> Create(RabbitMQConnectionParams rabbitMQConnectionParams)
        {
           return new RabbitMQReceiver(rabbitMQConnectionParams,CommunicationType.Response,  _logManager);
        }
    }
}
