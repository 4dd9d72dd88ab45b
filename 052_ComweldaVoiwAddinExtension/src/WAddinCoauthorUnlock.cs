namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>Release a co-authored document ("weldaVo.CoauthorUnlock"): the check-out ends without uploading the local copy.</summary>
    public class WAddinCoauthorUnlock : WAddinCoauthorCommand
    {
        public override bool Enabled => base.Enabled && IsCheckedOutByMe;

        protected override int ExecuteCommand()
        {
            if (!DocumentServer.RestAgency.DocumentAgent.UnlockDocument(ActiveDocument))
            {
                return -1;
            }
            ActiveDocument.IsCheckedOut = false;
            Record(ActiveDocument);
            return 0;
        }
    }
}
