/*
 * Sends one message per call and is disposable; RabbitMQSender implements it.
 */
using System;
using System.Threading.Tasks;

namespace RabbitMQOperator.Interfaces
{
    public interface ISender : IDisposable
    {
        Task SendRequest(string message);
    }
}
