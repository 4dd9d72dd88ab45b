/*
 * The outcomes a command can report. None is 0, so it is the default value of an unset status
 * field.
 */
namespace weldaVo.IWInterfaces
{
    /// <summary>Result of running a command.</summary>
    public enum IWCommandExecuteStatus
    {
        None = 0,
        Abort = 1,
        Cancelled = 2,
        CheckoutCancelled = 3,
        Command_AuditTrailInserted = 4,
        CommandExecuteCancelAndRelaunch = 5,
        Completed = 6,
        Failed = 7,
        FileClosed = 8,
        NotChanged = 9,
    }
}
