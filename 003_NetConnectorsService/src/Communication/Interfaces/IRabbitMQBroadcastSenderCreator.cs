/*
 * Contract for creating an ISender for broadcasts from RabbitMQ connection parameters.
 */
using RabbitMQOperator.Entities;
using RabbitMQOperator.Interfaces;

namespace NetConnectors.Communication.Interfaces
{
    public interface IRabbitMQBroadcastSenderCreator
    {
        ISender CreateSender(RabbitMQConnectionParams connectionParams);
    }
}
