namespace weldaVo.Work.Tools
{
    /// <summary>A document about to be saved: whether the host shows its Save As dialog (1), not (0), or cannot tell (-1).</summary>
    public class WOfficeBeforeSaveEventArgs : WOfficeEventArgs
    {
        public int SaveAsUI { get; set; }
    }
}
