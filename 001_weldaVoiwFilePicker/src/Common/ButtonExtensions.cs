using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace weldaVo.iwFilePicker.Common
{
    /// <summary>Opens and closes a button's drop-down menu (its context menu) from code, as the filter buttons do on click.</summary>
    public static class ButtonExtensions
    {
        public static void OpenContextMenu(this Button button, PlacementMode placement)
        {
            if (button.ContextMenu == null)
            {
                return;
            }

            button.ContextMenu.PlacementTarget = button;
            button.ContextMenu.Placement = placement;
            button.ContextMenu.IsOpen = true;
        }

        public static void CloseContextMenu(this Button button)
        {
            if (button.ContextMenu != null)
            {
                button.ContextMenu.IsOpen = false;
            }
        }
    }
}
