using System.Collections.Generic;
using System.Linq;
using Com.weldaVo.IWAddinInterfaces;
using Microsoft.Office.Interop.Word;
using weldaVo.IWInterfaces;

namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>
    /// Compare the active file with another version: the document given by the caller (the task
    /// pane's "weldaVo.Compare.OriginalDocument" when it is not the active version itself) or chosen
    /// in the picker, else (no dialog allowed) the version before the active one. The other
    /// version is fetched read-only; the add-in then has the host compare the two (original =
    /// the other version, revised = active file) with the settings below.
    /// </summary>
    public class WAddinCompareFiles : WAddinFilesCommand, IWAddinCompareOptions
    {
        public override IWEnumAttemptFileOperation AttemptFileOperation => IWEnumAttemptFileOperation.WAddinCompareDocumentsAttemptOp;

        public IWAddinFile OriginalDocument { get; set; }

        public IWAddinFile RevisedDocument { get; set; }

        public WordCompareDestination destination => WordCompareDestination.wdCompareDestinationRevised;

        public WdGranularity GranularityLevel => WdGranularity.wdGranularityWordLevel;

        public bool CompareFormatting => true;

        public bool CompareCaseChanges => true;

        public bool CompareWhiteSpace => true;

        public bool CompareTables => true;

        public bool CompareHeaders => true;

        public bool CompareFootnotes => true;

        public bool CompareTextboxes => true;

        public bool CompareFields => true;

        public bool CompareComments => true;

        public bool CompareMoves => true;

        public string OriginalAuthor => OriginalDocument?.WDocument?.Author;

        public string RevisedAuthor => RevisedDocument?.WDocument?.Author ?? Server?.LoginUserID;

        public bool ignoreAllComparisonWarnings => !IsUIVisible;

        public WdMergeFormatFrom FormatForm => WdMergeFormatFrom.wdMergeFormatFromPrompt;

        protected override int ExecuteCommand()
        {
            if (ActiveFile == null)
            {
                return 1;
            }
            IWDocument active = ContextItems.ObjectByName("weldaVo.Compare.RevisedDocument") as IWDocument ?? ActiveFile.WDocument;
            if (ContextItems.ObjectByName("weldaVo.Compare.OriginalDocument") is IWDocument original && active != null
                && !(original.DocNum == active.DocNum && original.VersionNumber == active.VersionNumber))
            {
                ContextItems.Add("weldaVo.SelectedWObject", original);
            }
            else if (!IsUIVisible && ContextItems.ObjectByName("weldaVo.SelectedWObject") == null && active != null)
            {
                IWDocument previous = ServerOf(active).RestAgency.DocumentAgent.GetDocumentVersions(active, 0)
                    ?.Where(v => v.VersionNumber < active.VersionNumber).OrderByDescending(v => v.VersionNumber).FirstOrDefault();
                if (previous == null)
                {
                    return 1;
                }
                ContextItems.Add("weldaVo.SelectedWObject", previous);
            }
            int result = base.ExecuteCommand();
            ContextItems.RemoveByName("weldaVo.SelectedWObject");
            if (result == 0)
            {
                OriginalDocument = SelectedFiles.ItemByIndex(0);
                RevisedDocument = ActiveFile;
            }
            return result;
        }
    }
}
