using System;
using System.IO;
using System.Linq;
using Com.weldaVo.iwCommandUtilities;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;

namespace weldaVo.Work.Integration.Objects
{
    /// <summary>
    /// A document that holds OLE links to other files: finding and classifying its links
    /// (repository documents or local files), and the helpers its host wrapper uses to add,
    /// relink, break and select them.
    /// </summary>
    public abstract class WOleLinkDocument : WOfficeDocument, IWOleLinkHandler
    {
        /// <summary>The link stream the file itself keeps (legacy links), read through the link manager.</summary>
        protected abstract string GetLegacyLinksFromOpenedFile(WOLELinkManager linkManager);
        public abstract IWOleLink[] ExtractOleLinksFromDocument(IWDocument wdoc);
        public abstract IWOleLinkMap ExtractLinkMapFromDocument();
        public abstract void WriteLinkMapToDocument(IWOleLinkMap map);
        public abstract bool AddOleLink(IWDocument wLinkSourceFile, bool displayAsIcon);
        public abstract bool AddLocalLink(string linkSourceFile, bool displayAsIcon);
        public abstract bool UpdateOrChangeLinkSource(IWOleLink oleLink, string linkId, IWDocument newLinkSourceFile, string newLinkSourcePath, out string newLinkId);
        public abstract bool BreakOleLink(IWOleLink oleLink, string linkId);
        public abstract bool SelOleLinkObject(IWOleLink oleLink, string linkId);

        /// <summary>True when the document has OLE links; counts tells how many point at repository documents.</summary>
        public bool ContainsOleLink(IWDocument document, out IWOleLinkCounts counts)
        {
            IWOleLink[] links = ExtractOleLinksFromDocument(document);
            counts = new WOleLinkCounts(links);
            return links.Length > 0;
        }

        /// <summary>The legacy link stream of the document's file; empty when it has none or cannot be read.</summary>
        protected string GetLegacyLinks(IWDocument wdoc)
        {
            try
            {
                return wdoc == null ? string.Empty : GetLegacyLinksFromOpenedFile(new WOLELinkManager(wdoc, FullName)) ?? string.Empty;
            }
            catch (Exception ex)
            {
                Log.Warn("cannot read the legacy links of " + FullName + ": " + ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// A link is a repository link when the link map or the legacy link stream names its
        /// source, or its source is a repository document's local copy; else a local link.
        /// </summary>
        protected void SetOleLinkType(IWDocument wdoc, WOleLink link, IWOleLinkMap map, string legacyLinks)
        {
            string source = link.SourceFullName;
            if ((map as WOleLinkMap)?.Contains(source) == true
                || (!string.IsNullOrEmpty(legacyLinks) && !string.IsNullOrEmpty(source)
                    && legacyLinks.IndexOf(Path.GetFileName(source), StringComparison.OrdinalIgnoreCase) >= 0)
                || WDocumentManager.IsWorkSiteDocument(source, out IWDocument _))
                link.LinkType = EnumOleLinkType.WELDAVO;
            else
                link.LinkType = EnumOleLinkType.LOCAL;
        }

        /// <summary>With a link id, only that instance matches; without one, every instance of the link.</summary>
        protected static bool FoundMatchedLink(IWOleLink oldLink, string oldLinkId, string linkId)
        {
            if (string.IsNullOrEmpty(linkId))
                return false;
            if (!string.IsNullOrEmpty(oldLinkId))
                return string.Equals(oldLinkId, linkId, StringComparison.OrdinalIgnoreCase);
            return oldLink?.LinkInstances?.Any(l => string.Equals(l, linkId, StringComparison.OrdinalIgnoreCase)) == true;
        }

        /// <summary>The path to relink to (the given path, else the new document's), or empty when it is the current source.</summary>
        protected static string GetNeedUpdatedLinkSourcePath(IWOleLink oleLink, IWDocument newLinkSourceFile, string newLinkSourcePath)
        {
            string path = string.IsNullOrEmpty(newLinkSourcePath) ? newLinkSourceFile?.FilePath : newLinkSourcePath;
            if (string.IsNullOrEmpty(path) || oleLink == null || string.Equals(path, oleLink.SourceFullName, StringComparison.OrdinalIgnoreCase))
                return string.Empty;
            return path;
        }

        /// <summary>The label shown under a link icon (the document's description, else the file name) and the icon's file.</summary>
        protected static string GetIconLabel(IWDocument wSourceDoc, string sourceFileName, out string iconFile, out int iconIndex)
        {
            iconIndex = 0;
            iconFile = FileUtil.GetExecFileAssociatedToExtension(Path.GetExtension(sourceFileName), "open", true) ?? string.Empty;
            string label = wSourceDoc?.Description;
            return string.IsNullOrEmpty(label) ? Path.GetFileName(sourceFileName) : label;
        }

        /// <summary>Closes the file when Word holds it open without a window (left behind by a relink).</summary>
        public static void CloseHiddenWordFile(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
                return;
            try
            {
                using (IWOfficeApplication app = WIntegratedAppFactory.CreateOfficeApplicationByName("WINWORD", false))
                using (IWOfficeDocument doc = app?.GetOfficeDocument(filePath, false))
                    doc?.Close(true);
            }
            catch (Exception ex)
            {
                Log.Warn("cannot close hidden file " + filePath + ": " + ex.Message);
            }
        }
    }
}
