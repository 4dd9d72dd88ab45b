namespace Com.weldaVo.WorkOfficeAddIn
{
    /// <summary>
    /// Outcome of writing a document's footer or metadata: nothing to do, written, failed, or
    /// cancelled by the user.
    /// </summary>
    public enum UpdateState
    {
        None,
        Completed,
        Failed,
        Cancelled
    }
}
