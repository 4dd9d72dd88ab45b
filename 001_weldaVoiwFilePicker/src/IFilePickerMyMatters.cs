namespace weldaVo.iwFilePicker
{
    /// <summary>The user's workspaces (my matters).</summary>
    public interface IFilePickerMyMatters : IFilePickerContainer
    {
    }
}
