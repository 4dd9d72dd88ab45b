/*
 * Writes timestamped lines to one log file per process, filtered by a level read from the registry
 * on every call, so a changed LogLevel takes effect without a restart. The public shortcuts all
 * lead to Write, either directly or through Trace, which first adds the caller's method name. For
 * shortcuts that take a level, 0 means not given and becomes DEBUG, or ERROR for PublishException.
 * Write checks the level and formats the line outside the lock, then sets the file path once under
 * the lock and appends.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace weldaVo.Utilities
{
    /// <summary>
    /// The client log: one file per process under the user's local application data
    /// (weldaVo\Logs\&lt;process&gt;.log). The level comes from the "LogLevel" DWORD of the client
    /// settings key (else the agent's debug key, else INFO); messages above it are dropped.
    /// </summary>
    public static class Log
    {
        private const string ClientKey = @"Software\weldaVo\Work\10.0\Client\Common";
        private const string AgentDebugKey = @"Software\weldaVo\Work\10.0\Common\Debug";
        private const string LevelValue = "LogLevel";
        /// <summary>
        /// Serializes appends from all threads of this process and guards the one-time setting of
        /// _filePath.
        /// </summary>
        private static readonly object _fileLock = new object();
        /// <summary>
        /// Null until the first line is written, then fixed for the life of the process.
        /// </summary>
        private static string _filePath;

        public static bool IsDebugEnabled => IsEnabled(LogLevel.DEBUG);

        public static void Debug(string message) => Write(LogLevel.DEBUG, message);
        public static void Debug(string message, LogLevel level) => Write(level == 0 ? LogLevel.DEBUG : level, message);
        public static void Debug(string message, Exception ex, LogLevel level = 0) => Write(level == 0 ? LogLevel.DEBUG : level, message + Environment.NewLine + ex);
        public static void Info(string message) => Write(LogLevel.INFO, message);
        public static void Info(string message, Exception ex) => Write(LogLevel.INFO, message + Environment.NewLine + ex);
        public static void Warn(string message) => Write(LogLevel.WARN, message);
        public static void Warn(string message, Exception ex) => Write(LogLevel.WARN, message + Environment.NewLine + ex);
        public static void Error(string message) => Write(LogLevel.ERROR, message);
        public static void Error(string message, Exception ex) => Write(LogLevel.ERROR, message + Environment.NewLine + ex);
        /// <summary>
        /// Fatal lines are written at ERROR, marked only by the FATAL prefix, so the ERROR setting
        /// decides whether they appear.
        /// </summary>
        public static void Fatal(string message) => Write(LogLevel.ERROR, "FATAL " + message);
        public static void Exception(Exception ex, string message) => Write(LogLevel.ERROR, message + Environment.NewLine + ex);

        public static void TraceEnter() => Trace(LogLevel.DEBUG, "enter", null);
        public static void TraceEnter(string message) => Trace(LogLevel.DEBUG, "enter", message);
        public static void TraceEnter(string message, int level) => Trace(level == 0 ? LogLevel.DEBUG : (LogLevel)level, "enter", message);
        public static void TraceEnter(LogLevel level) => Trace(level, "enter", null);
        public static void TraceEnter(int level) => Trace(level == 0 ? LogLevel.DEBUG : (LogLevel)level, "enter", null);
        public static void TraceEnter(TraceDataFlag flag) => Trace(LogLevel.DEBUG, "enter", "[" + flag + "]");
        public static void TraceEnter(LogSwitch logSwitch) => Trace(LogLevel.DEBUG, "enter", "[" + logSwitch + "]");
        public static void TraceExit() => Trace(LogLevel.DEBUG, "exit", null);
        public static void TraceExit(string message) => Trace(LogLevel.DEBUG, "exit", message);
        public static void TraceExit(LogLevel level) => Trace(level, "exit", null);
        public static void TraceExit(int level) => Trace(level == 0 ? LogLevel.DEBUG : (LogLevel)level, "exit", null);
        public static void TraceExit(string message, LogLevel level) => Trace(level, "exit", message);
        public static void TraceExit(string message, int level) => Trace(level == 0 ? LogLevel.DEBUG : (LogLevel)level, "exit", message);
        public static void TraceExit(string message, TraceDataFlag flag) => Trace(LogLevel.DEBUG, "exit", "[" + flag + "] " + message);
        public static void TraceExit(LogSwitch logSwitch) => Trace(LogLevel.DEBUG, "exit", "[" + logSwitch + "]");

        /// <summary>
        /// Writes an exception with its type and message, at ERROR unless a level is given.
        /// </summary>
        public static void PublishException(ExceptionType type, Exception ex, object message = null, LogLevel level = 0)
        {
            // The line reads [Fatal] message, then a line break and the exception's ToString text;
            // a null message leaves only the bracketed type before the break.
            Write(level == 0 ? LogLevel.ERROR : level, string.Format("[{0}] {1}{2}{3}", type, message, Environment.NewLine, ex));
        }

        private static void Trace(LogLevel level, string what, string message)
        {
            // The level is checked before the stack walk, so disabled tracing costs only the
            // registry reads.
            if (!IsEnabled(level))
            {
                return;
            }
            string name = "?";
            // Trace and every TraceEnter and TraceExit shortcut sit in Log, so the first frame
            // outside Log is the caller. When no such frame exists, the name stays ?.
            foreach (StackFrame frame in new StackTrace().GetFrames())
            {
                var method = frame.GetMethod();
                if (method != null && method.DeclaringType != typeof(Log))
                {
                    name = method.DeclaringType?.Name + "." + method.Name;
                    break;
                }
            }
            // The result looks like "enter Type.Method", with ": message" added after it when a
            // message is given.
            Write(level, string.IsNullOrEmpty(message) ? what + " " + name : what + " " + name + ": " + message);
        }

        private static bool IsEnabled(LogLevel level)
        {
            int configured = RegistryHandler.GetDWORDValue(ClientKey, LevelValue, 0);
            // A client value of 0 counts as unset and passes the choice to the agent's debug key,
            // which defaults to INFO.
            if (configured == 0)
            {
                configured = RegistryHandler.GetDWORDValue(AgentDebugKey, LevelValue, (int)LogLevel.INFO);
            }
            // A message is written when its level's number is at most the configured number, so a
            // higher setting lets more levels through.
            return (int)level <= configured;
        }

        private static void Write(LogLevel level, string message)
        {
            if (!IsEnabled(level))
            {
                return;
            }
            // The line is built before taking the lock. The level is padded to five characters and
            // the managed thread id is set in brackets.
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1,-5} [{2}] {3}{4}", DateTime.Now, level,
                Thread.CurrentThread.ManagedThreadId, message, Environment.NewLine);
            try
            {
                lock (_fileLock)
                {
                    if (_filePath == null)
                    {
                        string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "weldaVo", "Logs");
                        Directory.CreateDirectory(folder);
                        // The file is named after the process, so two running copies of one
                        // program append to the same file, while the lock covers only this
                        // process.
                        _filePath = Path.Combine(folder, Process.GetCurrentProcess().ProcessName + ".log");
                    }
                    // AppendAllText opens, appends and closes for each line, so the file is not
                    // held open between messages.
                    File.AppendAllText(_filePath, line);
                }
            }
            catch (Exception)
            {
                // Logging never breaks the caller.
            }
        }
    }
}
