/*
 * Carries the text and header values of one delivered message, plus two callbacks given by whoever
 * creates it. Ack and NAck only invoke those callbacks, so what settling means, and what happens
 * when both or neither are called, depends on the creator.
 */
using System;

namespace RabbitMQOperator.Communication
{
    /// <summary>
    /// One delivered message; Ack or NAck settles it
    /// </summary>
    public class ReceiveMessageArgs : EventArgs
    {
        /// <summary>
        /// These delegates are supplied at construction and invoked unchanged; this class keeps no
        /// record of whether either was called.
        /// </summary>
        private readonly Action _ack;
        private readonly Action _nack;

        public ReceiveMessageArgs(string message, string replyToUrl, string typeId, string correlationId, string operation, Action ack, Action nack)
        {
            Message = message;
            ReplyToUrl = replyToUrl;
            TypeId = typeId;
            CorrelationId = correlationId;
            Operation = operation;
            _ack = ack;
            _nack = nack;
        }

        public string Message { get; private set; }
        public string ReplyToUrl { get; private set; }
        public string TypeId { get; private set; }
        public string CorrelationId { get; private set; }
        public string Operation { get; private set; }

        public void Ack()
        {
            _ack();
        }

        /// <summary>
        /// Puts the message back on its queue
        /// </summary>
        public void NAck()
        {
            _nack();
        }
    }
}
