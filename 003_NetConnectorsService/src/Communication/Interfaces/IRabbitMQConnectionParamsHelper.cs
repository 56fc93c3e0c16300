/*
 * Contract for deciding whether a reconnect is needed by comparing incoming connection parameters
 * with the existing ones.
 */
using RabbitMQOperator.Entities;

namespace NetConnectors.Communication.Interfaces
{
    public interface IRabbitMQConnectionParamsHelper
    {
        /// <summary>
        /// Argument order matters: the incoming parameters come first, the current ones second.
        /// </summary>
        bool CheckIfBrokerReconnectRequired(RabbitMQConnectionParams rabbitMQConnectionParams, RabbitMQConnectionParams existingConnectionParams);
        bool CheckIfBroadcastReconnectRequired(RabbitMQConnectionParams rabbitMQConnectionParams, RabbitMQConnectionParams existingConnectionParams);
    }
}
