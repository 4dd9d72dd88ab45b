namespace weldaVo.Utilities
{
    /// <summary>
    /// How serious a published exception is; written with the exception into the log.
    /// </summary>
    public enum ExceptionType
    {
        Unknown = 0,
        Fatal = 1,
        Critical = 2,
        Warning = 3,
        Error = 4
    }
}
