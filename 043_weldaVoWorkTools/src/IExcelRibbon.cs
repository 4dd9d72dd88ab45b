namespace weldaVo.Work.Tools
{
    /// <summary>The buttons of the Excel add-in's ribbon that a plug-in may click.</summary>
    public enum ExcelRibbonButtons
    {
        Open,
        SaveAs,
        SaveAndSync,
        SaveAsVersion,
        SaveAsPdfOrXps
    }

    /// <summary>The Excel add-in's ribbon as its plug-in host hands it to plug-ins: whether a button can be clicked now, and clicking it.</summary>
    public interface IExcelRibbon
    {
        bool CanClickButton(ExcelRibbonButtons button);

        bool ClickButton(ExcelRibbonButtons button);
    }
}
