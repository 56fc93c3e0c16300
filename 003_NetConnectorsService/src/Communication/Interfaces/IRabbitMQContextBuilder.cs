/*
 * Declares an interface that fixes IRabbitMQWorkerBuilderGeneric's type argument to
 * IRabbitMQConnectionContext.
 */
namespace NetConnectors.Communication.Interfaces
{
    public interface IRabbitMQContextBuilder : IRabbitMQWorkerBuilderGeneric<IRabbitMQConnectionContext>
    {
    }
}
