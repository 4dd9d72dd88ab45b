using Com.weldaVo.IWAddinInterfaces;
using weldaVo.IWInterfaces;

namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>
    /// The document footer ("weldaVo.WorkSiteInsertFooter"): the library, number and version of
    /// the active file's document, e.g. "DB1/12.3", for the add-in to write into the footer.
    /// </summary>
    public class WAddinGetFooter : WAddinCommand, IWAddinFooter
    {
        public IWAddinFile ActiveFile { get; set; }

        public string FooterString { get; set; }

        public override bool Enabled => Document != null;

        private IWDocument Document => ActiveFile?.WDocument ?? ActiveFile?.NgcFile?.GetWDocument();

        protected override int ExecuteCommand()
        {
            IWDocument document = Document;
            if (document == null)
            {
                return 1;
            }
            FooterString = $"{document.Database}/{document.DocNum}.{document.VersionNumber}";
            return 0;
        }
    }
}
