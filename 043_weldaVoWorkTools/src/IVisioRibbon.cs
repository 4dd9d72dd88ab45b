namespace weldaVo.Work.Tools
{
    /// <summary>The buttons of the Visio add-in's ribbon that a plug-in may click.</summary>
    public enum VisioRibbonButtons
    {
        WS_Open,
        WS_Save_As,
        WS_Save_and_Sync,
        WS_Save_As_Version,
        FixedFormatDoc
    }

    /// <summary>The Visio add-in's ribbon as its plug-in host hands it to plug-ins: whether a button can be clicked now, and clicking it.</summary>
    public interface IVisioRibbon
    {
        bool CanClickButton(VisioRibbonButtons button);

        bool ClickButton(VisioRibbonButtons button);
    }
}
