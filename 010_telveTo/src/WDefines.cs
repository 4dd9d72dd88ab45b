/*
 * Enumerations shared by the repair, uninstall and cleanup code: message kinds for titles,
 * operation states, and progress views. WUninstallHandler sets EStatus values on itself and pushes
 * them inside progress reports.
 */
namespace telveTo
{
    public enum ETitileDisplayType
    {
        MODIFY_SETUP_MSG,
        REPAIR_SUCCESSFUL_MSG,
        INSTALL_SUCCESSFUL_MSG,
        UNINSTALL_SUCCESSFUL_MSG,
        REPAIR_FAILED_MSG,
        UNINSTALL_FAILED_MSG,
        REPAIR_CANCELLED_MSG,
        UNINSTALL_CANCELLED_MSG,
        CLEANUP_SUCCESSFUL_MSG,
        CLEANUP_FAILED_MSG,
    };

    public enum EStatus
    {
        /// <summary>
        /// Zero is explicit, so a default EStatus is notStarted, which is also the value the
        /// handler constructor sets.
        /// </summary>
        notStarted = 0,
        canRepair,
        canUninstall,
        starting,
        started,
        processing,
        completed,
        rebootRequired,
        succeeded,
        canceled,
        failed,
        repairStage0,
        repairStage1,
        repairStage2,
        repairStageFinal,
        /// <summary>
        /// The clean values belong to the cleanup run and are kept apart from the uninstall states
        /// above.
        /// </summary>
        cleanStarted,
        cleanProcessing,
        cleanCompleted,
        cleanSucceeded,
        cleanFailed,
    }

    public enum EProgressView
    {
        NoProgress = 0,
        RepairInitializing,
        RepairStarted,
        RepairProgressing,
        RepairFinal,
        RepairCompleted,
        RepairRootRequired,
        UninstallInitializing,
        UninstallStarted,
        UninstallProgressing,
        UninstCompleted,
        CleanupStarted,
        CleanupProgressing,
        CleanupCompleted
    }
}
