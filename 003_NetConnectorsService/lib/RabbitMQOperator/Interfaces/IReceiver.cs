/*
 * Contract for an async-disposable consumer that runs, reports deliveries of type T, errors and
 * info through events, and can disconnect.
 */
using System;
using System.Threading.Tasks;

namespace RabbitMQOperator.Interfaces
{
    public interface IReceiver<T> : IAsyncDisposable
    {
        bool IsOpen { get; }

        event EventHandler<T> OnRequestReceived;
        event EventHandler<string> OnError;
        event EventHandler<string> OnInfo;

        Task RunAsync();

        Task DisconnectAsync();
    }
}
