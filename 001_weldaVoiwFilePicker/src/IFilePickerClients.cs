namespace weldaVo.iwFilePicker
{
    /// <summary>A list of clients.</summary>
    public interface IFilePickerClients : IFilePickerContainer
    {
    }
}
