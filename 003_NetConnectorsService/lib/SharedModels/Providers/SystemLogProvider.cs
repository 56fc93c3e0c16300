/*
 * Sends connector log records to the system event log under the connector's name, registering that
 * name as a source in the Application log whenever it is missing, and mapping numeric levels to
 * entry types.
 */
using System.Diagnostics;
using SharedModels.LogModel.Interfaces;

namespace SharedModels.Providers
{
    /// <summary>
    /// Writes to the system event log, with the connector name as the event source
    /// </summary>
    public class SystemLogProvider : IEventLogProvider
    {
        private readonly string _source;

        public SystemLogProvider(string connectorName)
        {
            _source = connectorName;
        }

        public void WriteLog(string message, int logLevel, string eventSource, string requestID, string identityValue)
        {
            if (!EventLog.SourceExists(_source))
            {
                EventLog.CreateEventSource(_source, "Application");
            }

            // Levels 3 and above (Error, Fatal) become Error, 2 becomes Warning, and 0, 1 or any
            // other value becomes Information; for example, 4 gives Error.
            var entryType = logLevel >= 3 ? EventLogEntryType.Error
                : logLevel == 2 ? EventLogEntryType.Warning
                : EventLogEntryType.Information;

            // The caller's eventSource only goes into the text, because the entry's own source is
            // always the connector name.
            EventLog.WriteEntry(_source,
                $"Source = {eventSource} | RequestID = {requestID} | IdentityValue = {identityValue} | {message}",
                entryType);
        }
    }
}
