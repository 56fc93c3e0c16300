/*
 * Decides whether a change of RabbitMQConnectionParams needs a reconnect, separately for the
 * broker and for broadcast. Each kind has its own set of properties, picked out by an attribute. A
 * reconnect is required when any property in that set differs between the new and the existing
 * parameters.
 */
using NetConnectors.Communication.Interfaces;
using RabbitMQOperator.Entities;
using RabbitMQOperator.Entities.Attributes;
using System;
using System.Linq;
using System.Reflection;

namespace NetConnectors.Communication
{
    internal class RabbitMQConnectionParamsHelper : IRabbitMQConnectionParamsHelper
    {
        private static readonly PropertyInfo[] _brokerReconnectProperties;
        private static readonly PropertyInfo[] _broadcastReconnectProperties;

        /// <summary>
        /// Reflection runs once per process. It keeps the public properties that carry the
        /// attribute, looked up with inherit: false.
        /// </summary>
        static RabbitMQConnectionParamsHelper()
        {
            _brokerReconnectProperties = typeof(RabbitMQConnectionParams)
                .GetProperties()
                .Where(m => m.GetCustomAttributes(typeof(RabbitMQBrokerReconnectAttribute), inherit: false).Any())
                .ToArray();

            _broadcastReconnectProperties = typeof(RabbitMQConnectionParams)
               .GetProperties()
               .Where(m => m.GetCustomAttributes(typeof(RabbitMQBroadcastReconnectAttribute), inherit: false).Any())
               .ToArray();
        }

        public bool CheckIfBroadcastReconnectRequired(RabbitMQConnectionParams rabbitMQConnectionParams, RabbitMQConnectionParams existingConnectionParams)
        {
            return CheckIfReconnectRequired(_broadcastReconnectProperties, rabbitMQConnectionParams, existingConnectionParams);
        }

        public bool CheckIfBrokerReconnectRequired(RabbitMQConnectionParams rabbitMQConnectionParams, RabbitMQConnectionParams existingConnectionParams)
        {
            return CheckIfReconnectRequired(_brokerReconnectProperties, rabbitMQConnectionParams, existingConnectionParams);
        }

        private bool CheckIfReconnectRequired(PropertyInfo[] properties, RabbitMQConnectionParams rabbitMQConnectionParams, RabbitMQConnectionParams existingConnectionParams)
        {
            if (rabbitMQConnectionParams == null)
            {
                throw new ArgumentNullException(nameof(rabbitMQConnectionParams));
            }
            if (existingConnectionParams == null)
            {
                throw new ArgumentNullException(nameof(existingConnectionParams));
            }
            if (properties == null)
            {
                throw new ArgumentNullException(nameof(properties));
            }

            // Returns at the first property that differs; an empty property list means no
            // reconnect is needed.
            foreach (var item in properties)
            {
                var newObj = item.GetValue(rabbitMQConnectionParams, null);
                var existingObj = item.GetValue(existingConnectionParams, null);
                // object.Equals treats two nulls as equal and compares boxed values and strings by
                // value. For example, "host-a" against "host-b" gives true, while 5 against 5
                // gives false.
                if (!Equals(newObj, existingObj))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
