namespace weldaVo.iwFilePicker
{
    /// <summary>The recently used emails.</summary>
    public interface IFilePickerRecentEMails : IFilePickerContainer
    {
    }
}
