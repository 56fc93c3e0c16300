/*
 * Contract for creating a data ISender from connection parameters, with a log manager supplied on
 * each call.
 */
using LogCmdlet.API.Interfaces;
using RabbitMQOperator.Entities;
using RabbitMQOperator.Interfaces;

namespace NetConnectors.Communication.Interfaces
{
    public interface IRabbitMQDataSenderCreator
    {
        ISender CreateSender(RabbitMQConnectionParams connectionParams, ILogManager logManager);
    }
}
