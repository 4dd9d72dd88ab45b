using System;
using System.Threading.Tasks;

namespace weldaVo.Utilities
{
    /// <summary>Runs work on the thread pool without waiting for it; a failure is logged.</summary>
    public static class VelveMexTask
    {
        public static Task Run_Async(Action action) => Task.Run(action).ContinueWith(LogFault, TaskContinuationOptions.OnlyOnFaulted);

        public static Task Run_Async(Func<Task> action) => Task.Run(action).ContinueWith(LogFault, TaskContinuationOptions.OnlyOnFaulted);

        private static void LogFault(Task task) => Log.PublishException(ExceptionType.Error, task.Exception?.GetBaseException(), "background task failed");
    }
}
