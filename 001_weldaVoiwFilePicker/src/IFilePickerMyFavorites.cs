namespace weldaVo.iwFilePicker
{
    /// <summary>The user's favorites.</summary>
    public interface IFilePickerMyFavorites : IFilePickerContainer
    {
    }
}
