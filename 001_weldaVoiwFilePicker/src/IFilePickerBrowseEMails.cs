namespace weldaVo.iwFilePicker
{
    /// <summary>The emails of a client or workspace, or an email search.</summary>
    public interface IFilePickerBrowseEMails : IFilePickerContainer
    {
    }
}
