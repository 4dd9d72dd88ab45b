/*
 * Two settable integer formats, UserFormat and MetadataFormat; the interface sets no range for
 * either.
 */
namespace weldaVo.iwFilePicker
{
    public interface IDisplayFormat
    {
        int UserFormat { get; set; }

        int MetadataFormat { get; set; }
    }
}
