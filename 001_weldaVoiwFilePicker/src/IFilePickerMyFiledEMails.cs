namespace weldaVo.iwFilePicker
{
    /// <summary>The emails the user filed.</summary>
    public interface IFilePickerMyFiledEMails : IFilePickerContainer
    {
    }
}
