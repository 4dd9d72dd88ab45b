namespace Com.weldaVo.WorkOfficeAddIn
{
    /// <summary>
    /// The host's loaded ThisAddIn, as Office's add-in runtime sets it when it loads the add-in.
    /// Each host add-in (004-008) compiles this file with its own ThisAddIn.
    /// </summary>
    internal static class Globals
    {
        internal static ThisAddIn ThisAddIn { get; set; }
    }
}
