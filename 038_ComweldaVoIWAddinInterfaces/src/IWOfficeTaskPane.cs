namespace Com.weldaVo.IWAddinInterfaces
{
    /// <summary>
    /// The repository web pane of a host window, as automation sees it.
    /// </summary>
    public interface IWOfficeTaskPane
    {
        /// <summary>HTML of the page shown in the pane, or empty.</summary>
        string GetWeldaVoPaneHTML();
    }

    /// <summary>
    /// Events an IWOfficeTaskPane raises to automation clients.
    /// </summary>
    public interface IWOfficeTaskPaneEvents
    {
        /// <summary>The pane's page finished loading.</summary>
        void OnPaneLoaded(object sender);
    }
}
