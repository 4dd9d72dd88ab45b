using System.Windows.Forms;

namespace weldaVo.iwCommands
{
    /// <summary>The wait cursor the commands show while they work with the server.</summary>
    public static class Utilities
    {
        public static void ShowWaitCursor()
        {
            Cursor.Current = Cursors.WaitCursor;
        }

        public static void HideWaitCursor()
        {
            Cursor.Current = Cursors.Default;
        }
    }
}
