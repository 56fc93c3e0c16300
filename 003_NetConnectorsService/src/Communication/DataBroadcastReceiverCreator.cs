/*
 * Builds RabbitMQ receivers in Request communication mode, each sharing the log manager injected
 * at construction. A null log manager is rejected up front, so no receiver is created without one.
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
    internal class DataBroadcastReceiverCreator : IDataBroadcastReceiverCreator
    {
        private ILogManager _logManager;
        public DataBroadcastReceiverCreator(ILogManager logManager)
        {
            _logManager = logManager ?? throw new ArgumentNullException(nameof(logManager), "Log manager cannot be null");
        }

        /// <summary>
        /// Nothing is cached: every call returns a new receiver.
        /// </summary>
        public IReceiver<ReceiveMessageArgs> Create(RabbitMQConnectionParams rabbitMQConnectionParams)
        {
            return new RabbitMQReceiver(rabbitMQConnectionParams,CommunicationType.Request, _logManager);
        }
    }
}
