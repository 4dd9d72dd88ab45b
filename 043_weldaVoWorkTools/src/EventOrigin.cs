namespace weldaVo.Work.Tools
{
    /// <summary>Who asked for the action plug-ins are told about: the add-in's own UI, the automation API, or the server.</summary>
    public enum EventOrigin
    {
        Windows4WorkAddin,
        EventOriginWorkApi,
        FooterUpdateRequestFromWeldaVo
    }
}
