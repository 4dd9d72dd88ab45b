namespace iwZipHttpServer
{
    /// <summary>
    /// The log calls of the handlers (LogWrapper hands them to weldaVo.Utilities.Log).
    /// </summary>
    public interface ILogWrapper
    {
        void TraceEnter();
        void TraceExit();
        void Debug(string message);
        void Warn(string message);
        void Info(string message);
    }
}
