using System.IO;
using weldaVo.IWInterfaces;

namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>
    /// The window caption of a file ("GetWDocumentCaption"), left in Description: a server
    /// document shows its name, number and version and its server, marked when it is read-only
    /// or checked out to the user; another file shows its name. It also serves the add-in's
    /// lookup of a path's server document ("GetWDocumentFromPath"), which reads ActiveFile.
    /// </summary>
    public class WAddinBuildDocCaption : WAddinFileCommand
    {
        public override bool Enabled => true;

        protected override int ExecuteCommand()
        {
            IWDocument document = ActiveDocument;
            if (document == null)
            {
                Description = Path.GetFileName(ActiveFile?.FullName ?? string.Empty);
                return 0;
            }
            string state = ActiveFile.ReadOnly ? " [Read-Only]" : document.IsCheckedOut ? " [Checked out]" : string.Empty;
            string server = ServerOf(document)?.Display_name;
            Description = $"{document.Description} #{document.DocNum}v{document.VersionNumber}{state}" + (string.IsNullOrEmpty(server) ? string.Empty : " - " + server);
            return 0;
        }
    }
}
