/*
 * Contract for level-filtered logging: a threshold that can be read and changed, plus writes to
 * the connector log, the system event log or both. Each record can carry an optional source,
 * request ID and identity value.
 */
using System;

namespace LogCmdlet.API.Interfaces
{
    public interface ILogManager : IDisposable
    {
        int GetLogLevel();

        void SetLogLevel(int newLevel);

        void WriteDBLog(int logLevel, string message, string eventSource = null, string requestGUID = null, string identityValue = null);

        void WriteSystemEventLog(int logLevel, string message, string eventSource = null, string requestGUID = null, string identityValue = null);

        void WriteToAllLogs(int logLevel, string message, string eventSource = null, string requestGUID = null, string identityValue = null);
    }
}
