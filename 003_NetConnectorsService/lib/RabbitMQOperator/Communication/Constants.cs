namespace RabbitMQOperator.Communication
{
    public static class Constants
    {
        /// <summary>
        /// Fanout exchange the healthcheck requests are broadcast on
        /// </summary>
        public const string BroadcastExchangeName = "lornetix.connectors.broadcast";

        /// <summary>
        /// Queue the healthcheck answers are sent to
        /// </summary>
        public const string BroadcastResponseQueueName = "lornetix.connectors.broadcast.response";

        /// <summary>
        /// Message header that names the requested operation
        /// </summary>
        public const string OperationHeader = "operation";
    }
}
