using Autofac;
using NetConnectors.Communication.Interfaces;
using NetConnectors.Interfaces;
using System;

namespace NetConnectors.Communication
{
    /// <summary>
    /// A stateful builder: call SetHost, then Build. The host name is shared between these calls,
    /// so the two must not interleave across threads.
    /// </summary>
    internal class RabbitMQHostBuilder : IRabbitMQHostBuilder
    {
        #region Property
        private IContainer _container;
        private string _hostName;
        #endregion

        public RabbitMQHostBuilder(IContainer container)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container), $"Container cannot be null at RabbitMQ host builder initialization");
        }

        /// <summary>
        /// Build the RabbitMQ host.
        /// </summary>
        /// <returns>An instance of <see cref="IRabbitMQHost"/> representing the built RabbitMQ host.</returns>
        /// <exception cref="ArgumentNullException">Thrown when the <see cref="_container"/> or <see cref="_hostName"/> is null.</exception>
        public IRabbitMQHost Build()
        {
            // If SetHost was never called, the RabbitMQHost constructor throws
            // ArgumentNullException.
            return new RabbitMQHost(_hostName, _container);
        }

        /// <summary>
        /// Sets the host name for the RabbitMQ host.
        /// </summary>
        /// <param name="host">The host name to set.</param>
        /// <exception cref="ArgumentNullException">Thrown if the host name is null.</exception>
        public void SetHost(string host)
        {
            // Only null is rejected here. Empty or whitespace names fail later, in the
            // RabbitMQHost constructor during Build.
            _hostName = host ?? throw new ArgumentNullException(nameof(host), $"Host name cannot be null or empty.");
        }      
    }
}
