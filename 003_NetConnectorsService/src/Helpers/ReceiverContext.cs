/*
 * Holds one receiver together with the Autofac lifetime scope it was resolved from, keyed by
 * communication type. Disposing the context disconnects the receiver and then ends that scope.
 * Calling Create again replaces the held pair without disposing the earlier one.
 */
using System;
using Autofac;
using RabbitMQOperator.Communication;
using RabbitMQOperator.Communication.Enums;
using RabbitMQOperator.Interfaces;

namespace NetConnectors.Helpers
{
    internal class ReceiverContext<T> : IDisposable where T : class, IReceiver<ReceiveMessageArgs>
    {
        private ContextItem _current;

        public void Create(ILifetimeScope lifetimeScope, CommunicationType communicationType)
        {
            var receiver = lifetimeScope.ResolveKeyed<T>(communicationType);
            _current = new ContextItem(lifetimeScope, receiver);
        }

        public T Receiver => _current?.Receiver;

        private class ContextItem : IDisposable
        {
            public ContextItem(ILifetimeScope lifetimeScope, T receiver)
            {
                Scope = lifetimeScope;
                Receiver = receiver;
            }
            
            public ILifetimeScope Scope { get; private set; }

            public T Receiver { get; private set; }

            public void Dispose()
            {
                // The disconnect is waited on before the scope is disposed, so the receiver shuts
                // down while the components resolved from that scope still exist.
                Receiver?.DisconnectAsync().Wait();
                Scope?.Dispose();
                Receiver = null;
                Scope = null;
            }
        }

        public void Dispose()
        {
            _current?.Dispose();
            _current = null;
        }
    }
}
