/*
 * Fallback ILogManager that appends each call as one line of text to BackupLog.txt, in the
 * directory of the assembly that constructed it. All public write methods pass through
 * WriteLogRecord and differ only in the label they record. The level accessors just log the
 * request.
 */
using System;
using System.IO;
using System.Reflection;
using LogCmdlet.API.Interfaces;

namespace NetConnectors
{
	/// <summary>
	/// Logger helper class to log critical errors, if no logger is created, or log manager was not created in DI container
	/// </summary>
	internal class BackupLogger : ILogManager
    {
		/// <summary>
		/// Path of the backup log file
		/// </summary>
		private readonly string LogFilePath;

		private const string ConnectorFileName = "BackupLog.txt";

        public BackupLogger()
        {
            // GetCallingAssembly returns the assembly of the code that called this constructor, so
            // the file is written beside that caller's binary.
            var currentAssembly = Assembly.GetCallingAssembly();
            var currentAssemblyPath = Path.GetDirectoryName(currentAssembly.Location);

            LogFilePath = Path.Combine(currentAssemblyPath, ConnectorFileName);
        }

        void WriteLogRecord(
            string backupLogType,
            int logLevel,
            string message,
            string eventSource = null,
            string requestID = null,
            string identityValue = null)
		{
			// Fields are joined with " | " in a fixed order. A null source, request ID or identity
			// value shows as empty text, and a message containing line breaks spreads over several
			// lines.
			string logString = $"{DateTime.Now.ToString("dddd, dd MMMM yyyy HH:mm:ss.fff")} " +
                $"| BackupLogType = {backupLogType} " +
				$"| EventLevel = {logLevel} " +
				$"| Source = {eventSource} " +
				$"| RequestID = {requestID} " +
				$"| IdentityValue = {identityValue} " +
				$"| {message} " +
				Environment.NewLine;
			// Any failure to write is swallowed, so logging through this class never throws back
			// to the caller.
			try
			{
				// The file is opened, appended to and closed on each call, and created if missing.
				File.AppendAllText(LogFilePath, logString);
			}
			catch
            {
                // No log nothing to do.
			}
		}

        public int GetLogLevel()
        {
			WriteLogRecord(
				backupLogType: "BackupLogger internal",
				logLevel: 0,
				message: $"GetLogLevel requested. Returning 0, as this is backup logger",
				eventSource: nameof(BackupLogger));

			// Always 0, whatever SetLogLevel was given.
			return 0;
		}

        public void SetLogLevel(int newLevel)
        {
			// The requested level is only recorded, never stored.
			WriteLogRecord(
				backupLogType: "BackupLogger internal",
				logLevel: 0,
				message: $"SetLogLevel with newLeve = '{newLevel}' requested. Ignoring it, as we are inside backup logger",
				eventSource: nameof(BackupLogger));
		}

        public void WriteDBLog(int logLevel, string message, string eventSource = null, string requestID = null, string identityValue = null)
        {
			WriteLogRecord(
				backupLogType: nameof(WriteDBLog),
				logLevel: logLevel,
				message: message,
				eventSource: eventSource,
				requestID : requestID,
				identityValue: identityValue);
		}

        public void WriteSystemEventLog(int logLevel, string message, string eventSource = null, string requestID = null, string identityValue = null)
        {
			WriteLogRecord(
				backupLogType: nameof(WriteSystemEventLog),
				logLevel: logLevel,
				message: message,
				eventSource: eventSource,
				requestID : requestID,
				identityValue: identityValue);
		}

        public void WriteToAllLogs(int logLevel, string message, string eventSource = null, string requestID = null, string identityValue = null)
        {
			WriteLogRecord(
				backupLogType: nameof(WriteToAllLogs),
				logLevel: logLevel,
				message: message,
				eventSource: eventSource,
				requestID: requestID,
				identityValue: identityValue);
		}

        public void Dispose()
        {
            // Do nothing - no resource usage at the moment
		}
    }
}
