/*
 * Disposable per-host contract that exposes its Host, accepts an array of connection parameters,
 * and checks connections.
 */
using System;
using RabbitMQOperator.Entities;

namespace NetConnectors.Interfaces
{
    public interface IRabbitMQHost : IDisposable 
    {
        string Host { get; }

        void UpdateConnections(RabbitMQConnectionParams[] rabbitMQConnectionParams);

        void CheckConnection();
    }
}
