using System;
using System.Runtime.InteropServices;
using weldaVo.Utilities;

namespace weldaVo.Work.Integration.Objects
{
    /// <summary>
    /// COM message filter for calls into a busy Office application: a call the host rejects as
    /// busy is retried for up to 10 seconds. Where COM is not there (no ole32), Register and
    /// Revoke do nothing.
    /// </summary>
    public class OleMessageFilter : IOleMessageFilter
    {
        private const int SERVERCALL_ISHANDLED = 0;
        private const int SERVERCALL_RETRYLATER = 2;
        private const int PENDINGMSG_WAITDEFPROCESS = 2;
        private const int RETRY_LIMIT_MS = 10000;

        public static void Register()
        {
            Set(new OleMessageFilter());
        }

        public static void Revoke()
        {
            Set(null);
        }

        private static void Set(IOleMessageFilter filter)
        {
            try
            {
                CoRegisterMessageFilter(filter, out IOleMessageFilter _);
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                Log.Debug("no COM message filter here: " + ex.Message);
            }
        }

        int IOleMessageFilter.HandleInComingCall(int dwCallType, IntPtr hTaskCaller, int dwTickCount, IntPtr lpInterfaceInfo) => SERVERCALL_ISHANDLED;

        /// <summary>Retry at once while the host is busy, for up to 10 seconds; -1 cancels the call.</summary>
        int IOleMessageFilter.RetryRejectedCall(IntPtr hTaskCallee, int dwTickCount, int dwRejectType)
        {
            return dwRejectType == SERVERCALL_RETRYLATER && dwTickCount < RETRY_LIMIT_MS ? 99 : -1;
        }

        int IOleMessageFilter.MessagePending(IntPtr hTaskCallee, int dwTickCount, int dwPendingType) => PENDINGMSG_WAITDEFPROCESS;

        [DllImport("Ole32.dll")]
        private static extern int CoRegisterMessageFilter(IOleMessageFilter newFilter, out IOleMessageFilter oldFilter);
    }
}
