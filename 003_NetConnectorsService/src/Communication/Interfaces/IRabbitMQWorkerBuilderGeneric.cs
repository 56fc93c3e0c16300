/*
 * Generic factory contract that builds a T from one set of connection parameters.
 */
using RabbitMQOperator.Entities;

namespace NetConnectors.Communication.Interfaces
{
    public interface IRabbitMQWorkerBuilderGeneric<T>
    {
        T Build(RabbitMQConnectionParams connectionParams);
    }
}
