/*
 * Bottom-bar model holding lists of server and file type items, each with a separately settable
 * selected item.
 */
namespace weldaVo.iwFilePicker
{
    using System.Collections.Generic;

    public interface IFilePickerBottomBarModel
    {
        List<IFilePickerServerItem> serverItems { get; set; }

        IFilePickerServerItem serverSelected { get; set; }

        List<IFilePickerFileTypeItem> fileTypeItems { get; set; }

        IFilePickerFileTypeItem fileTypeSelected { get; set; }
    }
}
