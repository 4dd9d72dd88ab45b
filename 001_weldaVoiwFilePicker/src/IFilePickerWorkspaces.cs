namespace weldaVo.iwFilePicker
{
    /// <summary>A list of workspaces.</summary>
    public interface IFilePickerWorkspaces : IFilePickerContainer
    {
    }
}
