using LogCmdlet.API.Interfaces;
using RabbitMQOperator.Entities;

namespace RabbitMQOperator.Communication
{
    /// <summary>
    /// Sends the answers of data requests to the connector's response queue
    /// </summary>
    public class RabbitMQDataSender : RabbitMQSender
    {
        public RabbitMQDataSender(RabbitMQConnectionParams connectionParams, ILogManager logManager)
            : base(connectionParams, logManager, connectionParams.ResponseQueueName, RabbitMQReceiver.GetQueueArguments(connectionParams))
        {
        }
    }
}
