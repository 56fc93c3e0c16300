using System;
using System.IO;
using SharedModels.Interfaces;

namespace SharedModels.Providers
{
    /// <summary>
    /// The service's "DB log": one line a record in a log file named after the connector, beside the program
    /// </summary>
    public class ServiceLogProvider : ILogProvider
    {
        private static readonly object _fileLock = new object();
        private readonly string _logFilePath;

        public ServiceLogProvider(string connectorName)
        {
            _logFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, connectorName + ".log");
        }

        public void WriteLog(string message, int logLevel, string eventSource, string requestID, string identityValue)
        {
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} | {logLevel} | {eventSource} | {requestID} | {identityValue} | {message}";

            lock (_fileLock)
            {
                File.AppendAllText(_logFilePath, line + Environment.NewLine);
            }
        }
    }
}
