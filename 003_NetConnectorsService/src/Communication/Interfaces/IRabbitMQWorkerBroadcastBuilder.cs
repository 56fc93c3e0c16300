/*
 * Names IRabbitMQWorkerBuilderGeneric over IRabbitMQWorker as an interface of its own, with no
 * added members.
 */
namespace NetConnectors.Communication.Interfaces
{
    public interface IRabbitMQWorkerBroadcastBuilder : IRabbitMQWorkerBuilderGeneric<IRabbitMQWorker>
    {
    }
}
