/*
 * Describes one navigation bar entry with a settable id and display text.
 */
namespace weldaVo.iwFilePicker
{
    public interface IFilePickerNavigationBarItem
    {
        string Id { get; set;}
        string Text { get; set;}
    }
}
