/*
 * Navigation bar entry pairing an identifier with display text; both stay settable after
 * construction.
 */
namespace weldaVo.iwFilePicker.DataService
{
    public class FilePickerNavigationBarItem : IFilePickerNavigationBarItem
    {
        public string Id { get; set; }
        public string Text { get; set; }

        public FilePickerNavigationBarItem(string id, string text)
        {
            Id = id;
            Text = text;
        }
    }
}
