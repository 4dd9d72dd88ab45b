/*
 * Makes a task pane visible to COM that shows the HTML of a DocWebControl on request. It raises
 * OnPaneLoaded through its COM event interface when the control reports that its document has
 * loaded.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Visio;
using IWAddinInterfaces = Com.weldaVo.IWAddinInterfaces;

namespace Com.weldaVo.WorkOfficeAddIn
{

    [ComVisible(true)]
    [Guid("ee7d1fab-79b3-4fd2-a22a-fd9dd4f52f34")]
    [ComSourceInterfaces(typeof(IWAddinInterfaces.IWOfficeTaskPaneEvents))]
    [ClassInterface(ClassInterfaceType.AutoDual),
    ComDefaultInterface(typeof(IWAddinInterfaces.IWOfficeTaskPane))]
    public class WVisioTaskPane : IWAddinInterfaces.IWOfficeTaskPane
    {
        private readonly Microsoft.Office.Interop.Visio.Window m_oVisioWindow;
        private readonly DocWebControl m_oControl;
        public WVisioTaskPane(object VisioWindow, DocWebControl control)
        { 
            // The as cast gives null instead of throwing when the object is not a Visio window.
            m_oVisioWindow = VisioWindow as Microsoft.Office.Interop.Visio.Window;
            // control can be null
            m_oControl = control;

            // Without a control, no handler is attached and OnPaneLoaded never fires.
            if (m_oControl != null)
                m_oControl.OnDocumentLoaded += OnDocumentLoaded;
        }
        #region IWOfficeTaskPane

        public string GetWeldaVoPaneHTML()
        {
            // An empty string is returned when there is no control or the control returns null.
            return m_oControl?.GetHtmlDocument() ?? "";
        }
        #endregion
        #region Events
        public delegate void OnPaneLoadedHandler(object sender);
        public event OnPaneLoadedHandler OnPaneLoaded;

        private void OnDocumentLoaded(object sender)
        {
            // Passes the pane, not the control, as sender. With no subscribers, nothing happens.
            OnPaneLoaded?.Invoke(this);
        }

        #endregion Events
    }
}
