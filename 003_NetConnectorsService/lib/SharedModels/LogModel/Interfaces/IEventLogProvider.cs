namespace SharedModels.LogModel.Interfaces
{
    /// <summary>
    /// The system event log
    /// </summary>
    public interface IEventLogProvider
    {
        void WriteLog(string message, int logLevel, string eventSource, string requestID, string identityValue);
    }
}
