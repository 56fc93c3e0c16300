namespace SharedModels.Interfaces
{
    /// <summary>
    /// The connector's own log ("DB log")
    /// </summary>
    public interface ILogProvider
    {
        /// <summary>
        /// Registered once, built from the config's connector name.
        /// </summary>
        void WriteLog(string message, int logLevel, string eventSource, string requestID, string identityValue);
    }
}
