namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>Backstage "open from" ("weldaVo.OpenFileFrom"): documents chosen in the open picker are opened as by the open command.</summary>
    public class WAddinOpenFileFrom : WAddinOpenFiles
    {
    }
}
