namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>Open a co-authored document ("weldaVo.CoauthorOpen"): the local copy is brought up to the server's content and checked out to the user.</summary>
    public class WAddinCoauthorOpen : WAddinCoauthorCommand
    {
        protected override int ExecuteCommand()
        {
            ActiveFile.WDocument = Fetch(ActiveDocument, false).WDocument;
            return 0;
        }
    }
}
