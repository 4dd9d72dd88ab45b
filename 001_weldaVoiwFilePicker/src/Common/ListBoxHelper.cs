using System.Windows.Controls;

namespace weldaVo.iwFilePicker.Common
{
    /// <summary>Helpers for list boxes.</summary>
    public static class ListBoxHelper
    {
        /// <summary>Scrolls the list back to its first item.</summary>
        public static void ScrollToTop(ListBox listBox)
        {
            if (listBox?.Items.Count > 0)
            {
                listBox.ScrollIntoView(listBox.Items[0]);
            }
        }
    }
}
