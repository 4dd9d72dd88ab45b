/*
 * Hosts a multi-line text box as a profile panel control built by a settable CreateInstance
 * delegate. Its automation strings start as null and are only stored, and DataContext passes
 * through the interface to the element.
 */
using System;
using System.Windows.Controls;

namespace weldaVo.iwFilePicker.ProfilePanel
{
    /// <summary>
    /// This control to show a multi-lines textbox.
    /// </summary>
    public partial class FilePickerMultiLineTextBoxCtrl : UserControl,IFilePickerCtrl
    {
        public FilePickerMultiLineTextBoxCtrl()
        {
            InitializeComponent();
        }
        public string AutomationId { get; set; }

        public string AutomationHelpText { get; set; }

        public static Func<IFilePickerCtrl> CreateInstance { get; set; } = () => new FilePickerMultiLineTextBoxCtrl();

        object IFilePickerCtrl.DataContext
        {
            get => DataContext;
            set => DataContext = value;
        }
    }
}
