namespace weldaVo.iwFilePicker
{
    /// <summary>The recently used workspaces.</summary>
    public interface IFilePickerRecentWorkSpaces : IFilePickerContainer
    {
    }
}
