/*
 * Another IRabbitMQWorkerBuilderGeneric over IRabbitMQWorker, told apart from the broadcast one
 * only by its type.
 */
namespace NetConnectors.Communication.Interfaces
{
    public interface IRabbitMQWorkerBuilder : IRabbitMQWorkerBuilderGeneric<IRabbitMQWorker>
    {
    }
}
