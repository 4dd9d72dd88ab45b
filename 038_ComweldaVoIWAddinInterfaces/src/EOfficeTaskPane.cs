namespace Com.weldaVo.IWAddinInterfaces
{
    /// <summary>
    /// The add-in's task panes, as test automation names them.
    /// </summary>
    public enum EOfficeTaskPane
    {
        eTaskPaneBackground,
        eTaskPaneTimeline,
        eTaskPaneProperty,
        eTaskPaneVersionHistory,
        eTaskPaneLinksToFiles,
        eTaskPaneWorkOfflineBanner
    }
}
