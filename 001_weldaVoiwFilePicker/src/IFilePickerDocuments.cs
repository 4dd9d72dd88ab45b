namespace weldaVo.iwFilePicker
{
    /// <summary>A list of documents.</summary>
    public interface IFilePickerDocuments : IFilePickerContainer
    {
    }
}
