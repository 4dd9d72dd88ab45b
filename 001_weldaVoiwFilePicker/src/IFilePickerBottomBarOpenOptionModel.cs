/*
 * Open option entry pairing an unsigned integer value with a name; it is the payload of the
 * bottom-bar view's OpenOptionSelected event.
 */
namespace weldaVo.iwFilePicker
{
    public interface IFilePickerBottomBarOpenOptionModel
    {
        uint Value { get; set; }

        string Name { get; set; }
    }
}
