using System;
using RabbitMQOperator.Entities;

namespace NetConnectors.Communication.Interfaces
{
    public interface IRabbitMQWorker : IDisposable
    {
        /// <summary>
        /// Exposes the settings in use; there is no setter, so new settings go through
        /// UpdateConfig.
        /// </summary>
        RabbitMQConnectionParams ConnectionParams { get; }

        /// <summary>
        /// Start connectors
        /// </summary>
        void Start();

        /// <summary>
        /// Update connections
        /// </summary>
        void UpdateConfig(RabbitMQConnectionParams connectionParams);

        /// <summary>
        /// Checks connection
        /// </summary>
        void CheckConnection();
    }
}
