using System;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;

namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>
    /// The print audit ("WRecordFilePrint"): the print of a server document, with the pages
    /// printed ("weldaVo.AuditPrintedPages"), goes into the document's history on the server.
    /// Returns 0 when recorded, -1 when the server refused it.
    /// </summary>
    public class WAddinRecordFilePrint : WAddinFileCommand
    {
        protected override int ExecuteCommand()
        {
            IWDocument document = ActiveDocument;
            IWWeldaVoServer server = ServerOf(document);
            if (!Connect(server))
            {
                CommandExecuteStatus = IWCommandExecuteStatus.Failed;
                return -1;
            }
            var entry = new WDocumentHistory
            {
                activity_code = ContextItems.ObjectByName("weldaVo.AuditTrailType") as IWDocumentHistoryType? ?? IWDocumentHistoryType.eHistActivityPrint,
                application = ApplicationName,
                pages_printed = Convert.ToInt32(ContextItems.ObjectByName("weldaVo.AuditPrintedPages") ?? 0),
                location = Environment.MachineName,
                user = server.LoginUserID
            };
            if (!server.RestAgency.DocumentAgent.UpdateDocumentHistory(document, new IWDocumentHistory[] { entry }))
            {
                CommandExecuteStatus = IWCommandExecuteStatus.Failed;
                return -1;
            }
            CommandExecuteStatus = IWCommandExecuteStatus.Command_AuditTrailInserted;
            return 0;
        }
    }
}
