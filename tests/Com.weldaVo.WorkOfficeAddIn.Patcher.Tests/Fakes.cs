using System.Collections.Generic;
using Com.weldaVo.IWAddinInterfaces;
using Microsoft.Office.Interop.Word;
using weldaVo.IWInterfaces;

namespace Com.weldaVo.WorkOfficeAddIn.Patcher.Tests
{
    /// <summary>What the compare command hands in: the two files and Word's compare settings.</summary>
    internal class CompareOptions : IWAddinCompareOptions
    {
        public IWAddinFile OriginalDocument { get; set; }
        public IWAddinFile RevisedDocument { get; set; }
        public WordCompareDestination destination { get; set; } = WordCompareDestination.wdCompareDestinationBoth;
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
        public string OriginalAuthor => "ALICE";
        public string RevisedAuthor => "BOB";
        public bool ignoreAllComparisonWarnings => true;
        public WdMergeFormatFrom FormatForm => WdMergeFormatFrom.wdMergeFormatFromPrompt;
    }

    /// <summary>The add-in's event extension: records the merge events, and may cancel them.</summary>
    internal class MergeEvents : IWAddinCommandRaiseEventExtension
    {
        public bool Cancel { get; set; }
        public List<int> Fired { get; } = new List<int>();

        public void Fire_MergeDocuments(object document, string fileName, int fileOperation, ref bool cancel)
        {
            Fired.Add(fileOperation);
            cancel = Cancel;
        }
    }

    /// <summary>The export options a save-as-PDF command hands in.</summary>
    internal class FixedFormatOptions : IExportAsFixedFormatParams
    {
        public bool OpenAfterExport => false;
        public string OutputFileName { get; set; }
        public bool RelateToFixedFormatDocument => false;
        public IWEnumSaveDisposition SaveDisposition => IWEnumSaveDisposition.iwOverwrite;
    }
}
