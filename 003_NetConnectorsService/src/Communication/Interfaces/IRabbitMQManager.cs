/*
 * Contract for a disposable manager that takes a whole set of connection parameters at once and
 * checks connections.
 */
using System;
using System.Collections.Generic;
using RabbitMQOperator.Entities;

namespace NetConnectors.Communication.Interfaces
{
    public interface IRabbitMQManager : IDisposable
    {
        void UpdateConnections(IEnumerable<RabbitMQConnectionParams> connections);

        void CheckConnection();
    }
}
