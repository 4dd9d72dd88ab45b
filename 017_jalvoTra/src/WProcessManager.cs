using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace jalvoTra
{
    /// <summary>
    /// Collections of Static methods related to check process running status
    /// </summary>
    public static class WProcessManager
    {
        /// <summary>
        /// return list of decendent child process via parent process ID
        /// </summary>
        /// <param name="pId">parent process ID</param>
        /// <returns>list of decendent child process, empty list if no decendent process</returns>
        public static IList<IWProcess> GetChildProcess(int pId)
        {
            // Non-positive ids skip the query and give an empty list.
            List<IWProcess> lst = new List<IWProcess>();
            if (pId > 0)
            {
                try
                {
                    // Lists only direct children of pId through WMI, not grandchildren.
                    ManagementObjectSearcher searcher = new ManagementObjectSearcher(string.Format("Select * From Win32_Process Where ParentProcessID={0}", pId));
                    foreach (ManagementObject mo in searcher.Get())
                    {
                        // Children that exited between the query and this lookup give null and are
                        // skipped.
                        IWProcess p = WProcess.GetProcessById(Convert.ToInt32(mo["ProcessID"]));
                        if (p != null) { lst.Add(p); }
                    }
                }
                catch (Exception ex)
                {
                    WLogger.Error(ex);
                }
            }
            // The list is copied once more before being returned.
            return lst.ToList();
        }

        /// <summary>
        /// return if any object process is running
        /// </summary>
        /// <param name="childProcess">list of object process</param>
        public static bool AnyProcessRunning(IList<IWProcess> childProcess)
        {
            // A null or empty list means nothing is running.
            if (childProcess == null || !childProcess.Any())
            {
                return false;
            }

            for (int i = 0; i < childProcess.Count; i++)
            {
                IWProcess p = childProcess[i];
                if (p != null)
                {
                    // Looks each id up again, so a process that has exited counts as not running.
                    // A new process reusing the same id still counts as running.
                    IWProcess o = WProcess.GetProcessById(p.Id);
                    if (o != null) { return (o != null);}
                }
            }

            return false;
        }

        /// <summary>
        /// return if any decendent child process is running
        /// </summary>
        /// <param name="pId">parent process ID</param>
        /// <returns>True if any decendent process is running</returns>
        public static bool AnyChildProcessRunning(int pId)
        {
            return AnyProcessRunning(GetChildProcess(pId));
        }
    }
}
