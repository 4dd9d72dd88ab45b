using weldaVo.Utilities;

namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>Help ("weldaVo.WorkSiteHelp"): the online help's topic of the add-in opens in the browser.</summary>
    public class WAddinHelp : WAddinCommand
    {
        protected override int ExecuteCommand()
        {
            return VelveMexProcess.Start(HelpLinkBuilder.GetHelpTopicLink(HelpFile)) != null ? 0 : -1;
        }
    }
}
