namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>Version history of a co-authored document ("weldaVo.CoauthorVersionHistory"): its versions, newest first, in "weldaVo.Versions".</summary>
    public class WAddinCoauthorVersionHistory : WAddinCoauthorCommand
    {
        protected override int ExecuteCommand()
        {
            ContextItems.Add("weldaVo.Versions", DocumentServer.RestAgency.DocumentAgent.GetDocumentVersions(ActiveDocument, 0));
            return 0;
        }
    }
}
