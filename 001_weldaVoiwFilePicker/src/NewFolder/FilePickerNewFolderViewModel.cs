/*
 * Holds the data that the new-folder view and presenter share: the parts of the page address, the
 * token, the title, the folder name and an error flag.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using weldaVo.iwFilePicker.Common;

namespace weldaVo.iwFilePicker.NewFolder
{
    [ExcludeFromCodeCoverage]
    public class FilePickerNewFolderViewModel : BindableSource
    {
        private bool _displayErrorMessage;

        public bool DisplayErrorMessage
        {
            get
            {
                return _displayErrorMessage;
            }
            set
            {
                // Only this property goes through SetField; the others raise no change
                // notification of their own.
                SetField(ref _displayErrorMessage, value);
            }
        }

        public string ContainerId { get; set; }

        public string Locale { get; set; }

        public Object AccessToken { get; set; }

        public Uri Uri { get; set; }

        public string Domain { get; set; }

        public string Title { get; set; }

        public string FolderName { get; set; }

    }
}
