namespace SharedModels.Enums
{
    /// <summary>
    /// Log record levels, lowest first
    /// </summary>
    public enum LogLevel
    {
        Debug = 0,
        Info = 1,
        Warn = 2,
        Warning = Warn,
        Error = 3,
        Fatal = 4
    }
}
