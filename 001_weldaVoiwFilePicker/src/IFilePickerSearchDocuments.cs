/*
 * Document search results that also expose the search item behind them.
 */
namespace weldaVo.iwFilePicker
{
    using weldaVo.iwFilePicker.SearchPanel;

    /// <summary>A document search's results.</summary>
    public interface IFilePickerSearchDocuments : IFilePickerContainer
    {
        SearchItem SearchItem { get; }
    }
}
