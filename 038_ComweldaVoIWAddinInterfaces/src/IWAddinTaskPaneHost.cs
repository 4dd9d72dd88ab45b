namespace Com.weldaVo.IWAddinInterfaces
{
    /// <summary>
    /// A control shown in a document's task pane, bound to that document and to the ribbon
    /// button that opened it.
    /// </summary>
    public interface IWAddinTaskPaneHost
    {
        /// <summary>Full name of the document the pane belongs to; updated when it is saved under another name.</summary>
        string DocumentFullName { get; set; }

        /// <summary>ID of the ribbon control that opened the pane.</summary>
        string RibbonID { get; }
    }
}
