using System;
using System.Threading.Tasks;

namespace telveTo
{
    /// <summary>
    /// Uninstalls the current product and cleans up older builds (WUninstallHandler).
    /// </summary>
    public interface IWUninstallHandler
    {
        event EventHandler UninstallCancelled;
        event RepairUninstallHandler UninstallFailed;
        event RepairUninstallHandler CleanupFailed;

        EStatus Status { get; set; }

        Task<int> StartUninstallAsync(IProgress<ProgressReport> progress);

        Task<int> StartCleanupAsync(IProgress<ProgressReport> progress);

        bool CanUninstall();

        void Release();
    }
}
