/*
 * Plain data types back the picker's bottom bar. ServerItem pairs a server URL with its connection
 * flag, and FileTypeItem holds a file type name, its extensions and a display label.
 * BottomBarModel holds both lists and picks their initial selections when it is built.
 */
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;


namespace weldaVo.iwFilePicker
{
    public class ServerItem : IFilePickerServerItem
    {
        public string Url { get; set; }
        public bool IsConnected { get; set; }

        public ServerItem(string url, bool isConnected)
        {
            Url = url;
            IsConnected = isConnected;
        }
    }

    public class FileTypeItem : IFilePickerFileTypeItem
    {
        public string Name { get; set; }
        public string fileExtensions { get; set; }
        public string NameAndExt { get; set; }

        public FileTypeItem (string name, string extensions)
        {
            Name = name;
            fileExtensions = extensions;
            // Builds the display label; for example, name "Text" and extensions "*.txt" give "Text
            // (*.txt )", with a space before the closing parenthesis.
            NameAndExt = name + " (" + extensions + " )";
        }
    }

    public class BottomBarModel : IFilePickerBottomBarModel
    {
        public IFilePickerServerItem serverSelected { get; set; }

        public List<IFilePickerServerItem> serverItems { get; set; }

        public IFilePickerFileTypeItem fileTypeSelected { get; set; }

        public List<IFilePickerFileTypeItem> fileTypeItems { get; set; }

        public static IFilePickerBottomBarModel CreateInstance(List<IFilePickerServerItem> listServerItem, List<IFilePickerFileTypeItem> listFileTypeItem, ConnectionMode connectionMode, DialogMode dialogMode)
        {
            return new BottomBarModel(listServerItem, listFileTypeItem, connectionMode, dialogMode);
        }

        public BottomBarModel(List<IFilePickerServerItem> _listServers, List<IFilePickerFileTypeItem> _listFileTypes, ConnectionMode connectionMode, DialogMode dialogMode)
        {
            serverItems = _listServers;

            // Selects the first server whose IsConnected is true; if no server is connected, or
            // the list is empty, serverSelected stays null.
            int index = 0;
            serverSelected = null;
            foreach (var serv in serverItems)
            {
                if (serv.IsConnected == true)
                {
                    serverSelected = serv;
                    break;
                }
                index++;
            }           

            fileTypeItems = _listFileTypes;
            // The first file type is the default, so the list must hold at least one item; an
            // empty list makes the indexer throw.
            fileTypeSelected = fileTypeItems[0];
        }
    }
}
