using System;
using weldaVo.iwFilePicker.Common;

namespace weldaVo.iwFilePicker.PreviewPanel
{
    /// <summary>
    /// What the preview browser loads: the document's content on the server, and the token and
    /// domain of the cookie that signs the request in.
    /// </summary>
    public class FilePickerPreviewViewModel : BindableSource
    {
        public Uri Uri { get; set; }

        public object AccessToken { get; set; }

        public string Domain { get; set; }
    }
}
