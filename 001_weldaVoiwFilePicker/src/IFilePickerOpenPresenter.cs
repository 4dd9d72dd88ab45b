namespace weldaVo.iwFilePicker
{
    /// <summary>The open picker's presenter.</summary>
    public interface IFilePickerOpenPresenter : IFilePickerPresenter
    {
    }
}
