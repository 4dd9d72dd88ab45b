using System;
using Com.weldaVo.iwCommandUtilities;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// Updates the repository footer of an open Office document. Context: "weldaVo.OfficeDocument"
    /// (the IWOfficeDocument) and "weldaVo.Footer" (the footer text); a document without a
    /// footer keeps none.
    /// </summary>
    public class WUpdateFooterCmd : WBaseCommand
    {
        protected override int ExecuteCommand()
        {
            try
            {
                var document = ContextItems?.ObjectByName("weldaVo.OfficeDocument") as IWOfficeDocument ?? throw new ArgumentException("no Office document");
                if (!document.InsertOrUpdateFooter(ContextItems.ObjectByName("weldaVo.Footer") as string ?? string.Empty, true))
                {
                    throw new InvalidOperationException($"footer of {document.FullName} not updated");
                }
                CommandExecuteStatus = IWCommandExecuteStatus.Completed;
                return (int)EIWCmdErrorCodes.iwCmdErrOK;
            }
            catch (Exception ex)
            {
                Log.Error("WUpdateFooterCmd failed", ex);
                OnExecuteFailed(ex);
                return (int)EIWCmdErrorCodes.iwCmdErrFailed;
            }
        }
    }
}
