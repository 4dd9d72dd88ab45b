using Microsoft.Office.Interop.Word;

namespace Com.weldaVo.WorkOfficeAddIn
{
    /// <summary>
    /// The Word ribbon's add-in, the connection to Word's events it makes at start-up, and the
    /// keys it binds: Ctrl+O and Ctrl+S run Word's FileOpen and FileSave, which the ribbon takes
    /// over (the bindings are kept in the Normal template).
    /// </summary>
    public partial class WRibbon
    {
        private WdThisAddIn _wdThisAddIn;
        private ConnectWord _connectHost;

        protected void BindFileOpenKeys()
        {
            BindKey("FileOpen", WdKey.wdKeyO);
        }

        protected void BindFileSaveKeys()
        {
            BindKey("FileSave", WdKey.wdKeyS);
        }

        private void BindKey(string command, WdKey key)
        {
            Application app = _wdThisAddIn.Application;
            app.CustomizationContext = app.NormalTemplate;
            app.KeyBindings.Add(WdKeyCategory.wdKeyCategoryCommand, command, app.BuildKeyCode(WdKey.wdKeyControl, key));
        }
    }
}
