namespace Com.weldaVo.iwAddinObjects
{
    /// <summary>What a PDF/XPS export is optimized for: printing or reading on screen.</summary>
    public enum OptimizeFor
    {
        Print,
        SCREEN
    }
}
