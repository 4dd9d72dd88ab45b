namespace weldaVo.iwFilePicker
{
    /// <summary>The recently used clients.</summary>
    public interface IFilePickerRecentClients : IFilePickerContainer
    {
    }
}
