/*
 * One message the configurator reports through OnDebugLog or OnConfigError, together with the name
 * of its source. Exception is null unless an error caused the record.
 */
using System;

namespace ConfigManager.Entites
{
    /// <summary>
    /// A record the configurator reports to its subscribers
    /// </summary>
    public class LogRecordEntity
    {
        public LogRecordEntity(string message, string sourceName, Exception exception = null)
        {
            Message = message;
            SourceName = sourceName;
            Exception = exception;
        }

        public string Message { get; private set; }

        public Exception Exception { get; private set; }

        public string SourceName { get; private set; }
    }
}
