using System;

namespace telveTo
{
    public delegate void RepairUninstallHandler(object sender, ActionEventArgs e);

    /// <summary>
    /// A failed step: the log file to look at and what went wrong.
    /// </summary>
    public class ActionEventArgs : EventArgs
    {
        public ActionEventArgs(string logFile, string message)
        {
            LogFile = logFile;
            Message = message;
        }

        public string LogFile { get; }

        public string Message { get; }
    }
}
