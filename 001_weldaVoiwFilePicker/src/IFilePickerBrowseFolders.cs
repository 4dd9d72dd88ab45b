namespace weldaVo.iwFilePicker
{
    /// <summary>The folders shown for browsing a workspace.</summary>
    public interface IFilePickerBrowseFolders : IFilePickerContainer
    {
    }
}
