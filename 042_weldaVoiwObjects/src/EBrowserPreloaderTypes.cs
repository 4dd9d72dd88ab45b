namespace weldaVo.iwObjects
{
    /// <summary>The server web views the add-ins may load ahead of their first use.</summary>
    public enum EBrowserPreloaderTypes
    {
        BrowseDialog,
        SideMenu
    }
}
