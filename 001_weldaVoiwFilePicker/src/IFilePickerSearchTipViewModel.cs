/*
 * Supplies read-only text for a search tips dialog. It covers help for basic, text and numeric
 * search operators, section titles, a cancel label, and additional help with a link.
 */
namespace weldaVo.iwFilePicker
{
    public interface IFilePickerSearchTipViewModel
    {
        string AtSymbolSearchOperatorHelpText { get; }

        string NumberSymbolSearchOperatorHelpText { get; }

        string DoubleQuoteSymbolSearchOperatorHelpText { get; }

        string AndTextSearchOperatorHelpText { get; }

        string OrTextSearchOperatorHelpText { get; }

        string NotTextSearchOperatorHelpText { get; }

        string NearNTextSearchOperatorHelpText { get; }

        string BracketsTextSearchOperatorHelpText { get; }

        string AsteriskTextSearchOperatorHelpText { get; }

        string QuestionMarkTextSearchOperatorHelpText { get; }

        string MinusSignNumericSearchOperatorHelpText { get; }

        string GreaterThanNumericSearchOperatorHelpText { get; }

        string LessThanNumericMarkTextSearchOperatorHelpText { get; }

        /// <summary>
        /// AdditionalSearchHelpLink is typed as a plain string, not a Uri.
        /// </summary>
        string AdditionalSearchHelpLink { get; }

        /// <summary>
        /// Title, CancelButtonText and the section headers below are getter-only, so callers cannot
        /// change them through this interface.
        /// </summary>
        string Title { get; }

        string CancelButtonText { get; }

        string BasicSearchOperators { get; }

        string TextSearchOperators { get; }

        string NumericSearchOperators { get; }

        string AdditionalSearchHelp { get; }
    }
}
