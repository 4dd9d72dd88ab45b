using System;

namespace iwWCS
{
    /// <summary>
    /// A message the inbox filer failed to file: how often it was tried, the last error and when
    /// it was recorded (the scheduler refuses it for an hour after the third try).
    /// </summary>
    public class ErrorInfo
    {
        public int Retry { get; set; }

        public string Error { get; set; }

        public DateTime LastModified { get; set; } = DateTime.Now;
    }
}
