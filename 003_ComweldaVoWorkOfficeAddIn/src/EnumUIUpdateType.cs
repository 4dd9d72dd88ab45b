namespace Com.weldaVo.WorkOfficeAddIn
{
    /// <summary>
    /// Enumeration used to send different UI update type events to plugins.
    /// </summary>
    public enum EnumUIUpdateType
    {
        /// <summary>
        /// All updates both the ribbon and the backstage; the other two limit the update to one of
        /// them.
        /// </summary>
        All,
        RibbonNoBackstage,
        BackstageOnly
    };
}
