using LogCmdlet.API.Interfaces;
using RabbitMQOperator.Entities;

namespace RabbitMQOperator.Communication
{
    /// <summary>
    /// Sends the answers of healthcheck broadcasts to the broadcast response queue
    /// </summary>
    public class RabbitMQBroadcastSender : RabbitMQSender
    {
        public RabbitMQBroadcastSender(RabbitMQConnectionParams connectionParams, ILogManager logManager)
            : base(connectionParams, logManager, Constants.BroadcastResponseQueueName, null)
        {
        }
    }
}
