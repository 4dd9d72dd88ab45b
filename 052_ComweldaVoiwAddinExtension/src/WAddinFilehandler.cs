using System;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;

namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>A server document's file was closed in the host ("OnWSFileClose"): the close goes into the document's history.</summary>
    public class WAddinFilehandler : WAddinFileCommand
    {
        protected override int ExecuteCommand()
        {
            IWWeldaVoServer server = ServerOf(ActiveDocument);
            if (!Connect(server))
            {
                return 1;
            }
            var entry = new WDocumentHistory { activity_code = IWDocumentHistoryType.eHistActivityClose, application = ApplicationName, location = Environment.MachineName, user = server.LoginUserID };
            return server.RestAgency.DocumentAgent.UpdateDocumentHistory(ActiveDocument, new IWDocumentHistory[] { entry }) ? 0 : -1;
        }
    }
}
