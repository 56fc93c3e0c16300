using System;

namespace RabbitMQOperator.Entities.Attributes
{
    /// <summary>
    /// Marks a connection parameter whose change needs a new data receiver connection
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class RabbitMQBrokerReconnectAttribute : Attribute
    {
    }
}
