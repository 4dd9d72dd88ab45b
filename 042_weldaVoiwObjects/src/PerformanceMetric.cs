namespace weldaVo.iwObjects
{
    /// <summary>The timings and measures the product log records.</summary>
    public enum PerformanceMetric
    {
        addInStartUp,
        InitRibbon,
        MailboxSync
    }
}
