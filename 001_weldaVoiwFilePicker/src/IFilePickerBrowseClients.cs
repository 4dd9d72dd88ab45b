namespace weldaVo.iwFilePicker
{
    /// <summary>The clients shown for browsing.</summary>
    public interface IFilePickerBrowseClients : IFilePickerContainer
    {
    }
}
