using LogCmdlet.API.Interfaces;
using NetConnectors.Communication.Interfaces;
using RabbitMQOperator.Communication;
using RabbitMQOperator.Entities;
using RabbitMQOperator.Interfaces;

namespace NetConnectors.Communication
{
    internal class RabbitMQDataSenderCreator : IRabbitMQDataSenderCreator
    {
        /// <summary>
        /// Returns a new RabbitMQDataSender for the given parameters and log manager on every call.
        /// </summary>
        public ISender CreateSender(RabbitMQConnectionParams connectionParams, ILogManager logManager)
        {
            return new RabbitMQDataSender(connectionParams, logManager);
        }
    }
}
