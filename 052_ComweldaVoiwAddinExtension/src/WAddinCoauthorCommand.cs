using System;
using Com.weldaVo.iwCommandUtilities;
using weldaVo.IWInterfaces;

namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>
    /// The base of the co-authoring commands: they work on a server document the user has open,
    /// checked out to this user for co-authoring, against its server.
    /// </summary>
    public abstract class WAddinCoauthorCommand : WAddinFileCommand
    {
        protected IWWeldaVoServer DocumentServer => ServerOf(ActiveDocument);

        protected bool IsCheckedOutByMe => ActiveDocument?.IsCheckedOut == true && string.Equals(ActiveDocument.in_use_by, DocumentServer?.LoginUserID, StringComparison.OrdinalIgnoreCase);

        public override bool Enabled => ActiveDocument != null && DocumentServer?.IsReachable == true;

        /// <summary>Writes the document's new state into the local copy's record.</summary>
        protected void Record(IWDocument document)
        {
            document.ServerName = DocumentServer.Display_name;
            document.FilePath = ActiveFile.FullName;
            WDocProfileManager.WriteDocumentProfile(document, ActiveFile.FullName);
            ActiveFile.WDocument = document;
        }
    }
}
