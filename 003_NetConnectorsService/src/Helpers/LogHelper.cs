/*
 * Gets an ILogManager from an Autofac scope. If the scope is null, or resolution returns null or
 * throws, it falls back to a new BackupLogger, and each fallback first logs the reason and the
 * caller.
 */
using System;
using Autofac;
using LogCmdlet.API.Interfaces;
using SharedModels.Enums;

namespace NetConnectors.Helpers
{
    internal static class LogHelper
    {
        public static ILogManager GetLogger(ILifetimeScope lifetimeScope)
        {
            ILogManager logManager;
            if (lifetimeScope != null)
            {
                try
                {
                    logManager = lifetimeScope.Resolve<ILogManager>();

                    if (logManager == null)
                    {
                        logManager = new BackupLogger();
                        logManager.WriteToAllLogs(LogLevel.Error.ToInt32(),
                            "Resolved logger is Null. Returning backup logger at GetLogger. GetLogger caller was '" +
                            ReflectionHelper.GetFullMethodName(2) + "'", ReflectionHelper.GetFullMethodName(1), null,
                            null);
                    }
                }
                catch (Exception e)
                {
                    // Resolution exceptions are not rethrown, so every branch hands the caller a
                    // logger.
                    logManager = new BackupLogger();

                    logManager.WriteToAllLogs(LogLevel.Error.ToInt32(),
                        $"Cannot resolve logger from container due to '{e}'. Using backup file logger. GetLogger caller was '{ReflectionHelper.GetFullMethodName(2)}",
                        ReflectionHelper.GetFullMethodName(1), null, null);
                }
            }
            else
            {
                logManager = new BackupLogger();
                // A missing scope is logged as Fatal rather than Error.
                logManager.WriteToAllLogs(LogLevel.Fatal.ToInt32(),
                    "_container is NULL at GetLogger. GetLogger caller was '" + ReflectionHelper.GetFullMethodName(2) +
                    "'", ReflectionHelper.GetFullMethodName(1), null, null);
            }

            return logManager;
        }
    }
}
