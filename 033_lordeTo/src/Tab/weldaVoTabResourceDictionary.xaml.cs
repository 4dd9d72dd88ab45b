using System.Windows;
using System.Windows.Controls;

namespace lordeTo.Tab
{
    public partial class weldaVoTabResourceDictionary : ResourceDictionary
    {
        /// <summary>
        /// Expects the button to sit in a ListBoxItem template whose Tag holds the owning
        /// weldaVoNoContentTab.
        /// </summary>
        void weldaVoNoContentTabButtonCloseCLick(object sender, RoutedEventArgs e)
        {
            if (sender is not Button button) return;
            // Throws if the templated parent is not a ListBoxItem or its Tag is not an
            // weldaVoNoContentTab.
            var item = (ListBoxItem)button.TemplatedParent;
            ((weldaVoNoContentTab)item.Tag).CloseButtonClick(item.Content);
        }
    }
}
