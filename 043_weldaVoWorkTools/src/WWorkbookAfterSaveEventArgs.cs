namespace weldaVo.Work.Tools
{
    /// <summary>A workbook Excel has saved, and whether the save succeeded.</summary>
    public class WWorkbookAfterSaveEventArgs : WOfficeEventArgs
    {
        public bool Success { get; set; }
    }
}
