/*
 * A WPF user control that implements IFilePickerCtrl; its code-behind only loads the XAML and
 * holds two automation strings, and a replaceable static factory creates new instances.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace weldaVo.iwFilePicker.ProfilePanel
{
    /// <summary>
    ///     Interaction logic for FilePickerEmailCtrl.xaml
    /// </summary>
    [SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
    [ExcludeFromCodeCoverage]
    public partial class FilePickerEmailCtrl : UserControl, IFilePickerCtrl
    {
        /// <summary>
        /// The setter is public, so any caller can replace this factory and change what later calls
        /// return.
        /// </summary>
        public static System.Func<IFilePickerCtrl> CreateInstance { get; set; } = () => new FilePickerEmailCtrl();
        object IFilePickerCtrl.DataContext { get => DataContext; set => DataContext = value; }
        public string AutomationId { get; set; } = "";
        public string AutomationHelpText { get; set; } = "";
        public FilePickerEmailCtrl()
        {
            InitializeComponent();
        }
    }
}
