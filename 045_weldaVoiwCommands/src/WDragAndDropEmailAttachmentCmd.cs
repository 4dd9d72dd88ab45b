using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// Makes the selected documents ready to be dropped into an e-mail as attachments: copies
    /// are saved in a folder of their own in the user's work folder and put on the clipboard as
    /// files, to be pasted or dropped into the message. The paths are the extended data.
    /// </summary>
    public class WDragAndDropEmailAttachmentCmd : WDocumentCommand
    {
        protected override void Run(IList<IWDocument> documents)
        {
            string folder = Path.Combine(SysWorkFolder.Root, "Attachments", Path.GetRandomFileName());
            var files = new StringCollection();
            foreach (IWDocument document in documents)
            {
                files.Add(Download(document, WWebDownloadCmd.FreePath(folder, CopyName(document)), false));
            }
            // The clipboard takes data on a single-threaded apartment thread only.
            Exception error = null;
            var clipboard = new Thread(() =>
            {
                try
                {
                    Clipboard.SetFileDropList(files);
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            });
            clipboard.SetApartmentState(ApartmentState.STA);
            clipboard.Start();
            clipboard.Join();
            if (error != null)
            {
                throw new InvalidOperationException("the files could not be put on the clipboard", error);
            }
            var paths = new string[files.Count];
            files.CopyTo(paths, 0);
            SetExtendedData(paths);
        }
    }
}
