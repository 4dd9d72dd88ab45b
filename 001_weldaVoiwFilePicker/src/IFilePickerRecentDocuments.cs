namespace weldaVo.iwFilePicker
{
    /// <summary>The recently used documents.</summary>
    public interface IFilePickerRecentDocuments : IFilePickerContainer
    {
    }
}
