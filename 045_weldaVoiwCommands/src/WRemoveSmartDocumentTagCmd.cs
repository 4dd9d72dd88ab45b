using System;
using Com.weldaVo.iwCommandUtilities;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// Removing a document's smart tag (its mail-file properties) is done by the Office add-in
    /// through its document patcher (CommandsManager.RemoveSmartDocumentTag), which this library
    /// cannot reach: run here, the command fails and raises ExecuteFailed.
    /// </summary>
    public class WRemoveSmartDocumentTagCmd : WBaseCommand
    {
        protected override int ExecuteCommand()
        {
            OnExecuteFailed(new NotSupportedException("smart document tags are removed by the Office add-in"));
            return (int)EIWCmdErrorCodes.iwCmdErrFailed;
        }
    }
}
