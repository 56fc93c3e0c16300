namespace RabbitMQOperator.Communication.Enums
{
    public enum CommunicationType
    {
        /// <summary>
        /// Healthcheck requests broadcast to every connector
        /// </summary>
        Request,

        /// <summary>
        /// Data requests of the connector's own queue, to be answered on its response queue
        /// </summary>
        Response
    }
}
