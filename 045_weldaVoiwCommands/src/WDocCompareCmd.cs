using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Word;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using weldaVo.iwObjects;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// Compares two versions in Word: of two selected documents the first is the original and
    /// the second the revised one; a single document is compared with its previous version.
    /// Both are downloaded, opened read-only and Word shows the comparison.
    /// </summary>
    public class WDocCompareCmd : WDocumentCommand
    {
        protected override void Run(IList<IWDocument> documents)
        {
            IWDocument revised = documents.Count > 1 ? documents[1] : documents[0];
            IWDocument original = documents.Count > 1 ? documents[0] : PreviousVersion(revised);
            foreach (IWDocument document in new[] { original, revised })
            {
                if (!WOfficeApplications.IsWordFile(document.DocExtension))
                {
                    throw new NotSupportedException($"{document.ID} ({document.DocExtension}) can't be compared in Word");
                }
            }
            string originalPath = Download(original);
            string revisedPath = Download(revised);
            Application word = WOfficeApplications.StartWord();
            Document comparison = word.CompareDocuments(word.Documents.Open(originalPath, ReadOnly: true), word.Documents.Open(revisedPath, ReadOnly: true));
            word.Visible = true;
            Log.Info($"compared {original.ID} with {revised.ID}: {comparison?.FullName}");
        }

        private IWDocument PreviousVersion(IWDocument document)
        {
            if (document.VersionNumber <= 1)
            {
                throw new InvalidOperationException($"{document.ID} has no earlier version");
            }
            return Fetch(new WObject(document.Database, $"{document.Database}!{document.DocNum}.{document.VersionNumber - 1}", Server(document).Display_name));
        }
    }
}
