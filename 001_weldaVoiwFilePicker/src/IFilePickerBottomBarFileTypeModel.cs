/*
 * Bottom-bar file type entry pairing an unsigned integer value with a display name.
 */
namespace weldaVo.iwFilePicker
{
    public interface IFilePickerBottomBarFileTypeModel
    {
        uint Value { get; set; }

        string Name { get; set; }
    }
}
