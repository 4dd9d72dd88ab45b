namespace weldaVo.iwFilePicker
{
    /// <summary>A list of folders.</summary>
    public interface IFilePickerFolders : IFilePickerContainer
    {
    }
}
