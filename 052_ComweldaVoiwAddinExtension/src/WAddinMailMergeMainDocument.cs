using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Word;

namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>Mail merge, step 1 ("weldaVo.WorkSiteSelectMainDocument"): the active Word document becomes the merge's starting document (form letters).</summary>
    public class WAddinMailMergeMainDocument : WAddinFileCommand
    {
        public override bool Enabled => ActiveWordDocument != null;

        /// <summary>The active document of Word; null for another host or none.</summary>
        protected Document ActiveWordDocument
        {
            get
            {
                try
                {
                    return (ApplicationObject as Application)?.ActiveDocument;
                }
                catch (COMException)
                {
                    return null;
                }
            }
        }

        protected override int ExecuteCommand()
        {
            MailMerge merge = ActiveWordDocument.MailMerge;
            if (merge.MainDocumentType == WdMailMergeMainDocType.wdNotAMergeDocument)
            {
                merge.MainDocumentType = WdMailMergeMainDocType.wdFormLetters;
            }
            return 0;
        }
    }
}
