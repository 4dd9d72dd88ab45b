namespace weldaVo.iwFilePicker
{
    /// <summary>A list of emails.</summary>
    public interface IFilePickerEMails : IFilePickerContainer
    {
    }
}
