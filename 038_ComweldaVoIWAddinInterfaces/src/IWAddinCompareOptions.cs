using Microsoft.Office.Interop.Word;

namespace Com.weldaVo.IWAddinInterfaces
{
    /// <summary>
    /// Where the result of a compare is shown. The first three values match Word's
    /// WdCompareDestination (Original, Revised, New), so a value can be cast to it; Both keeps
    /// the two compared documents open and shows the result in a new one.
    /// </summary>
    public enum WordCompareDestination
    {
        wdCompareDestinationOriginal = 0,
        wdCompareDestinationRevised = 1,
        wdCompareDestinationBoth = 2
    }

    /// <summary>
    /// The two files and the settings of a compare or combine chosen by the compare command.
    /// </summary>
    public interface IWAddinCompareOptions
    {
        IWAddinFile OriginalDocument { get; set; }

        IWAddinFile RevisedDocument { get; set; }

        WordCompareDestination destination { get; }

        WdGranularity GranularityLevel { get; }

        bool CompareFormatting { get; }

        bool CompareCaseChanges { get; }

        bool CompareWhiteSpace { get; }

        bool CompareTables { get; }

        bool CompareHeaders { get; }

        bool CompareFootnotes { get; }

        bool CompareTextboxes { get; }

        bool CompareFields { get; }

        bool CompareComments { get; }

        bool CompareMoves { get; }

        string OriginalAuthor { get; }

        string RevisedAuthor { get; }

        bool ignoreAllComparisonWarnings { get; }

        /// <summary>Whose formatting a combine keeps.</summary>
        WdMergeFormatFrom FormatForm { get; }
    }
}
