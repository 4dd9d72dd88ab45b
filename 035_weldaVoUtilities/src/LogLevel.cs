namespace weldaVo.Utilities
{
    /// <summary>
    /// Log levels, in the numbers the "LogLevel" registry value holds: a message is written when
    /// its level is at or below the configured one.
    /// </summary>
    public enum LogLevel
    {
        ERROR = 1,
        WARN = 2,
        INFO = 3,
        DEBUG = 4
    }

    /// <summary>Marks trace data as internal to the library that writes it.</summary>
    public enum TraceDataFlag
    {
        Internal = 1
    }

    /// <summary>Named trace switches; the name tags the trace line.</summary>
    public enum LogSwitch
    {
        ComConnectorMethod = 1
    }
}
