namespace weldaVo.iwFilePicker
{
    /// <summary>The user's checked-out documents.</summary>
    public interface IFilePickerCheckedOutDocuments : IFilePickerContainer
    {
    }
}
