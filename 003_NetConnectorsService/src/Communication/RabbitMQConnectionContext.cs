/*
 * Groups a required main worker with an optional broadcast worker and drives both through one
 * interface. Start, CheckConnection and UpdateConfig call the main worker first and then the
 * broadcast worker when one exists, and they throw ObjectDisposedException after disposal.
 */
using NetConnectors.Communication.Interfaces;
using RabbitMQOperator.Entities;
using System;

namespace NetConnectors.Communication
{
    internal class RabbitMQConnectionContext : IRabbitMQConnectionContext
    {
        private bool _disposed = false;

        public RabbitMQConnectionContext(IRabbitMQWorker worker, IRabbitMQWorker broadcast)
        {
            Worker = worker ?? throw new ArgumentNullException(nameof(worker), "Worker cannot be null.");
            // Null is allowed here, which is why every use below goes through ?.
            Broadcast = broadcast;
        }

        public IRabbitMQWorker Worker { get; private set; }

        public IRabbitMQWorker Broadcast { get; private set; }

        public void CheckConnection()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(RabbitMQConnectionContext), "Cannot check connection on a disposed context.");
            }
            Worker.CheckConnection();
            Broadcast?.CheckConnection();
        }

        public void Start()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(RabbitMQConnectionContext), "Cannot start a disposed context.");
            }
            Worker.Start();
            Broadcast?.Start();
        }

        public void UpdateConfig(RabbitMQConnectionParams connectionParams)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(RabbitMQConnectionContext), "Cannot update config on a disposed context.");
            }
            Worker.UpdateConfig(connectionParams);
            Broadcast?.UpdateConfig(connectionParams);
        }

        public void Dispose()
        {
            if (_disposed) { return; }

            // The nested finally disposes the broadcast worker even when the main worker throws.
            // Any exception is written to the console and swallowed, and the context is still
            // marked disposed, so a second Dispose does nothing.
            try
            {
                try
                {
                    Worker?.Dispose();
                }
                finally
                {
                    Broadcast?.Dispose();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error during disposal: " + ex.Message);
            }

            Worker = null;
            Broadcast = null;

            _disposed = true;
        }
    }
}
