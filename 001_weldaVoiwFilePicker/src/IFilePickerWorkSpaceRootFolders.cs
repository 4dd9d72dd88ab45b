namespace weldaVo.iwFilePicker
{
    using weldaVo.iwFilePicker.SearchPanel;

    /// <summary>The root folders of a workspace.</summary>
    public interface IFilePickerWorkSpaceRootFolders : IFilePickerContainer
    {
        SearchItem SearchItem { get; }
    }
}
