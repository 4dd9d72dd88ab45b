/*
 * Describes one file type entry with a name, an extensions string and a combined
 * name-and-extensions string.
 */
namespace weldaVo.iwFilePicker
{
    public interface IFilePickerFileTypeItem
    {
        string Name
        {
            get; set;
        }

        string fileExtensions
        {
            get; set;
        }

        string NameAndExt
        {
            get; set;
        }
    }
}
