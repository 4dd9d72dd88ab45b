namespace weldaVo.iwFilePicker
{
    /// <summary>A workspace search's results.</summary>
    public interface IFilePickerSearchWorkSpaces : IFilePickerContainer
    {
    }
}
