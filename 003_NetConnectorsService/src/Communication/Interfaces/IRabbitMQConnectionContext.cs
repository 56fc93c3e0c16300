/*
 * Contract for a disposable connection unit that starts, accepts new connection parameters, and
 * checks its connection.
 */
using System;
using RabbitMQOperator.Entities;

namespace NetConnectors.Communication.Interfaces
{
    public interface IRabbitMQConnectionContext : IDisposable
    {
        void Start();
        void UpdateConfig(RabbitMQConnectionParams connectionParams);
        void CheckConnection();
    }
}
