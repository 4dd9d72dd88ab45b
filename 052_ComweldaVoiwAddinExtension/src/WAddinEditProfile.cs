namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>
    /// The profile pane button ("weldaVo.EditProfile"): the host shows the server's profile page
    /// of the active document in a task pane; the command tells the ribbon it is available for a
    /// server document.
    /// </summary>
    public class WAddinEditProfile : WAddinFileCommand
    {
        protected override int ExecuteCommand() => 0;
    }
}
