/*
 * Two-step contract: hand over the per-queue configs, then build one params object per config;
 * RabbitMQConnectionParamsBuilder implements it.
 */
using System.Collections.Generic;
using ConfigManager.ConfigEntities;
using RabbitMQOperator.Entities;

namespace RabbitMQOperator.Interfaces
{
    public interface IRabbitMQConnectionParamsBuilder
    {
        void SetQueueConnectionsConfig(IEnumerable<ConnectionConfig> connectionConfigs);

        RabbitMQConnectionParams[] Build();
    }
}
