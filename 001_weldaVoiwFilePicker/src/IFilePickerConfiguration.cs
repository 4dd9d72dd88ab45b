/*
 * Read-only configuration: custom tab enabled flag, the metadata field name used for that tab, and
 * a new-folder button flag.
 */
namespace weldaVo.iwFilePicker
{
    public interface IFilePickerConfiguration
    {
        bool IsCustomTabEnabled { get; }

        string CustomTabMetadataField { get; }

        bool IsShowNewFolderButtonEnabled { get; }
    }
}
