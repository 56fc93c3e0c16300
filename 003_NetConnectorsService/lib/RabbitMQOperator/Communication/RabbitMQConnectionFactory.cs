/*
 * Maps a RabbitMQConnectionParams onto the RabbitMQ client's ConnectionFactory and opens a single
 * connection from it. A port of 0 and a null virtual host fall back to defaults, and TLS settings
 * come from the params.
 */
using RabbitMQ.Client;
using RabbitMQOperator.Entities;

namespace RabbitMQOperator.Communication
{
    internal static class RabbitMQConnectionFactory
    {
        /// <summary>
        /// Opens a connection to the broker the params name, over TLS when it is enabled
        /// </summary>
        internal static IConnection Create(RabbitMQConnectionParams connectionParams)
        {
            // Port 0 becomes UseDefaultPort, which lets the client choose its standard AMQP port,
            // or the TLS one when TLS is on. A null virtual host becomes the broker's root "/".
            // The TLS server name is the host, so the certificate is checked against that name.
            var factory = new ConnectionFactory
            {
                HostName = connectionParams.BrokerHost,
                Port = connectionParams.Port == 0 ? AmqpTcpEndpoint.UseDefaultPort : connectionParams.Port,
                UserName = connectionParams.UserName,
                Password = connectionParams.Password,
                VirtualHost = connectionParams.VirtualHost ?? "/",
                Ssl = { Enabled = connectionParams.IsTLSEnabled, ServerName = connectionParams.BrokerHost }
            };

            // The connector name becomes the client-provided connection name, which shows up on
            // the broker's side.
            return factory.CreateConnection(connectionParams.ConnectorName);
        }
    }
}
