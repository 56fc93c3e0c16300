/*
 * Contract for creating an IReceiver of ReceiveMessageArgs from one set of RabbitMQ connection
 * parameters.
 */
using RabbitMQOperator.Communication;
using RabbitMQOperator.Entities;
using RabbitMQOperator.Interfaces;

namespace NetConnectors.Communication.Interfaces
{
    public interface IDataCreator
    {
        IReceiver<ReceiveMessageArgs> Create(RabbitMQConnectionParams rabbitMQConnectionParams);
    }
}
