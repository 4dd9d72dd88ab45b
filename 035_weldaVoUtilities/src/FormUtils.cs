using System.Windows.Forms;

namespace weldaVo.Utilities
{
    /// <summary>Mouse helpers for WinForms controls.</summary>
    public static class FormUtils
    {
        /// <summary>A left click opens; the right button is left to context menus.</summary>
        public static bool IsMouseClick(MouseButtons button)
        {
            return button == MouseButtons.Left;
        }
    }
}
