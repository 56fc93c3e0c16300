/*
 * Keeps one integer threshold and compares the level of each record against it. A record that
 * passes goes to the log provider or the event log provider, and WriteToAllLogs tries both in that
 * order. The providers come from the caller; Dispose releases nothing.
 */
using LogCmdlet.API.Interfaces;
using SharedModels.Interfaces;
using SharedModels.LogModel.Interfaces;

namespace LogCmdlet.API
{
    /// <summary>
    /// Writes a record to the connector's log and/or the system event log when its level reaches the manager's level
    /// </summary>
    public class LogManager : ILogManager
    {
        private readonly IEventLogProvider _eventLogProvider;
        private readonly ILogProvider _logProvider;
        /// <summary>
        /// Not read-only, because SetLogLevel replaces it at run time and later writes use the new
        /// value.
        /// </summary>
        private int _logLevel;

        public LogManager(int logLevel, IEventLogProvider eventLogProvider, ILogProvider logProvider)
        {
            _logLevel = logLevel;
            _eventLogProvider = eventLogProvider;
            _logProvider = logProvider;
        }

        public int GetLogLevel()
        {
            return _logLevel;
        }

        public void SetLogLevel(int newLevel)
        {
            _logLevel = newLevel;
        }

        public void WriteDBLog(int logLevel, string message, string eventSource = null, string requestGUID = null, string identityValue = null)
        {
            // A record is written when its level is at or above the threshold. With a threshold of
            // 2, a record of level 3 is written and one of level 1 is dropped, so higher numbers
            // are treated as more important.
            if (logLevel >= _logLevel)
            {
                _logProvider.WriteLog(message, logLevel, eventSource, requestGUID, identityValue);
            }
        }

        public void WriteSystemEventLog(int logLevel, string message, string eventSource = null, string requestGUID = null, string identityValue = null)
        {
            if (logLevel >= _logLevel)
            {
                _eventLogProvider.WriteLog(message, logLevel, eventSource, requestGUID, identityValue);
            }
        }

        public void WriteToAllLogs(int logLevel, string message, string eventSource = null, string requestGUID = null, string identityValue = null)
        {
            // Each call checks the level on its own. With no SetLogLevel call in between, a record
            // reaches both logs or neither.
            WriteDBLog(logLevel, message, eventSource, requestGUID, identityValue);
            WriteSystemEventLog(logLevel, message, eventSource, requestGUID, identityValue);
        }

        public void Dispose()
        {
            // Providers are shared, nothing is held here
        }
    }
}
