/*
 * Reads the document and history type from the context, builds a WDocumentHistory from this
 * process's name, the machine name, the server's signed-in user and the edit duration, and posts
 * it through the server's REST client. Any exception, including a missing item or a refused
 * update, is logged, raised as ExecuteFailed and returns iwCmdErrFailed.
 */
using System;
using System.Diagnostics;
using Com.weldaVo.iwCommandUtilities;
using WeldaVo.Server.Rest.Service;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// Adds an entry to a document's history on its server. Context: "weldaVo.SelectedWObject"
    /// (the IWDocument), "weldaVo.AuditTrailType" (the IWDocumentHistoryType) and, for an edit,
    /// "weldaVo.AuditEditDuration" (seconds). Status Command_AuditTrailInserted when the server
    /// took the entry.
    /// </summary>
    public class WDocAuditCmd : WBaseCommand
    {
        protected override int ExecuteCommand()
        {
            try
            {
                var document = ContextItems?.ObjectByName("weldaVo.SelectedWObject") as IWDocument ?? throw new ArgumentException("no document selected");
                // The cast to IWDocumentHistoryType? gives null for a missing or differently typed
                // item, so the command throws.
                var type = ContextItems.ObjectByName("weldaVo.AuditTrailType") as IWDocumentHistoryType? ?? throw new ArgumentException("no history type");
                IWWeldaVoServer server = document.Server ?? throw new InvalidOperationException($"no server for {document.ID}");
                // Without an AuditEditDuration item the duration is 0. Convert.ToInt64 also
                // accepts an int or a numeric string, so "90" gives 90.
                var history = new WDocumentHistory
                {
                    activity_code = type,
                    application = Process.GetCurrentProcess().ProcessName,
                    duration = Convert.ToInt64(ContextItems.ObjectByName("weldaVo.AuditEditDuration") ?? 0L),
                    location = Environment.MachineName,
                    user = server.LoginUserID
                };
                string json = null;
                // A nonzero return means the server refused, and json carries its reply into the
                // message. A RestService that is not an iClientV2 makes the cast throw, and the
                // catch handles that too.
                if (((iClientV2)server.RestService).UpdateDocumentHistory(document, history, ref json) != 0)
                {
                    throw new InvalidOperationException($"history of {document.ID} not updated: {json}");
                }
                CommandExecuteStatus = IWCommandExecuteStatus.Command_AuditTrailInserted;
                return (int)EIWCmdErrorCodes.iwCmdErrOK;
            }
            catch (Exception ex)
            {
                Log.Error("WDocAuditCmd failed", ex);
                OnExecuteFailed(ex);
                return (int)EIWCmdErrorCodes.iwCmdErrFailed;
            }
        }
    }
}
