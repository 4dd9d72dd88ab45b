namespace weldaVo.Work.Tools
{
    /// <summary>The buttons of the Project add-in's ribbon that a plug-in may click.</summary>
    public enum ProjectRibbonButtons
    {
        OpenDocument,
        SaveAsDocument,
        SaveAndSyncDocument,
        SaveAsVersionDocument,
        ConvertToFixedFormatDocument
    }

    /// <summary>The Project add-in's ribbon as its plug-in host hands it to plug-ins: whether a button can be clicked now, and clicking it.</summary>
    public interface IProjectRibbon
    {
        bool CanClickButton(ProjectRibbonButtons button);

        bool ClickButton(ProjectRibbonButtons button);
    }
}
