namespace weldaVo.Work.Tools
{
    /// <summary>The buttons of the Word add-in's ribbon that a plug-in may click.</summary>
    public enum WordRibbonButtons
    {
        Open,
        Save_As,
        Save_And_Sync,
        SaveAs_Version,
        Convert_PDF
    }

    /// <summary>The Word add-in's ribbon as its plug-in host hands it to plug-ins: whether a button can be clicked now, and clicking it.</summary>
    public interface IWordRibbon
    {
        bool CanClickButton(WordRibbonButtons button);

        bool ClickButton(WordRibbonButtons button);
    }
}
