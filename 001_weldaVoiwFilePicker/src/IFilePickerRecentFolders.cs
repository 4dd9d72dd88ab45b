namespace weldaVo.iwFilePicker
{
    /// <summary>The recently used folders.</summary>
    public interface IFilePickerRecentFolders : IFilePickerContainer
    {
    }
}
