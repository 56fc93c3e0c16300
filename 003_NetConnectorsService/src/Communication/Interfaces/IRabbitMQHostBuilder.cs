/*
 * Builder contract pairing SetHost with Build, which returns an IRabbitMQHost.
 */
using NetConnectors.Interfaces;

namespace NetConnectors.Communication.Interfaces
{
    public interface IRabbitMQHostBuilder
    {
        void SetHost(string host);

        IRabbitMQHost Build();
    }
}
