/*
 * Holds the two visibilities the work pane binds to. The presenter flips them as a pair, so either
 * the placeholder message or the property panes are shown. The panel starts with the message
 * collapsed and the properties at Visibility's default, Visible.
 */
using System.Windows;
using weldaVo.iwFilePicker.Common;

namespace weldaVo.iwFilePicker.WorkPanel
{
    public class WorkPanelViewModel : BindableSource
    {
        public Visibility MessageVisibility
        {
            get => _msgVisibility;
            set => SetField(ref _msgVisibility, value);
        }
        public Visibility PropertyVisibility
        {
            get => _propertyVisibility;
            set => SetField(ref _propertyVisibility, value);
        }
        
        private Visibility _msgVisibility = Visibility.Collapsed;
        private Visibility _propertyVisibility; 

    }
}
