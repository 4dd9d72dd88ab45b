/*
 * A server entry described by its URL and a settable connected flag.
 */
namespace weldaVo.iwFilePicker
{
    public interface IFilePickerServerItem
    {
        bool IsConnected { get; set; }
        string Url { get; set; }
    }
}
