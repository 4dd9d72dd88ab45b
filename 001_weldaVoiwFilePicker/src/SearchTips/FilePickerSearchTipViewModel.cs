/*
 * Returns fixed English texts for the tips dialog to bind: section headings, one help line per
 * operator with an example, and the Close caption. Only the help link is computed, through
 * HelpLinkBuilder, on every read.
 */
using weldaVo.Utilities;

namespace weldaVo.iwFilePicker.SearchTips
{
    /// <summary>The texts of the search tips dialog: what each quick-search operator does.</summary>
    public class FilePickerSearchTipViewModel : IFilePickerSearchTipViewModel
    {
        /// <summary>
        /// These are literal strings rather than LocalizableResources, so the texts stay English
        /// whatever the culture.
        /// </summary>
        public string Title => "Search tips";

        public string CancelButtonText => "Close";

        public string BasicSearchOperators => "Basic search operators";

        public string AtSymbolSearchOperatorHelpText => "@user finds items owned by that user, e.g. @ALICE";

        public string NumberSymbolSearchOperatorHelpText => "#number finds a document by its number, e.g. #1234";

        public string DoubleQuoteSymbolSearchOperatorHelpText => "\"words\" finds the exact phrase";

        public string TextSearchOperators => "Text search operators";

        public string AndTextSearchOperatorHelpText => "AND finds items with both words";

        public string OrTextSearchOperatorHelpText => "OR finds items with either word";

        public string NotTextSearchOperatorHelpText => "NOT leaves out items with the word that follows";

        /// <summary>
        /// The n in this text is written out as a letter; the user puts a number in its place.
        /// </summary>
        public string NearNTextSearchOperatorHelpText => "NEAR/n finds words at most n words apart";

        public string BracketsTextSearchOperatorHelpText => "( ) groups terms, e.g. (budget OR plan) AND 2024";

        public string AsteriskTextSearchOperatorHelpText => "* stands for any characters, e.g. contr*";

        public string QuestionMarkTextSearchOperatorHelpText => "? stands for one character, e.g. m?n";

        public string NumericSearchOperators => "Numeric search operators";

        /// <summary>
        /// All three numeric lines write their examples with the # number prefix described above.
        /// </summary>
        public string MinusSignNumericSearchOperatorHelpText => "n-m finds numbers from n to m, e.g. #100-200";

        public string GreaterThanNumericSearchOperatorHelpText => "> finds larger numbers, e.g. #>100";

        public string LessThanNumericMarkTextSearchOperatorHelpText => "< finds smaller numbers, e.g. #<100";

        public string AdditionalSearchHelp => "More about searching";

        public string AdditionalSearchHelpLink => HelpLinkBuilder.GetNativeFilePickerLearnMoreLink();
    }
}
