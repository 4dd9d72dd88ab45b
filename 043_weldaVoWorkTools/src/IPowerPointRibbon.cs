namespace weldaVo.Work.Tools
{
    /// <summary>The buttons of the PowerPoint add-in's ribbon that a plug-in may click.</summary>
    public enum PowerPointRibbonButtons
    {
        OpenDoc,
        SaveAs,
        SaveSync,
        SaveAsVersion,
        SaveAsFixedFormatDoc
    }

    /// <summary>The PowerPoint add-in's ribbon as its plug-in host hands it to plug-ins: whether a button can be clicked now, and clicking it.</summary>
    public interface IPowerPointRibbon
    {
        bool CanClickButton(PowerPointRibbonButtons button);

        bool ClickButton(PowerPointRibbonButtons button);
    }
}
