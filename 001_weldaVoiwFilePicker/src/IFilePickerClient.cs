namespace weldaVo.iwFilePicker
{
    using weldaVo.iwFilePicker.SearchPanel;

    /// <summary>
    /// A client node is a container with filters and also an item, so it can sit in the tree.
    /// </summary>
    public interface IFilePickerClient : IFilePickerContainer, IFilePickerItem, IFilePickerFilter, IFilePickerAdvancedSearchFilter
    {
        /// <summary>
        /// Gets or sets
        /// Search item
        /// </summary>
        SearchItem SearchItem { get; set; }
    }
}
