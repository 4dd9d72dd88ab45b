using System.Collections.Generic;
using weldaVo.IWInterfaces;

namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>The user's co-authored documents ("weldaVo.CoauthorWorklist"): the documents checked out to the user, in "weldaVo.Worklist".</summary>
    public class WAddinCoauthorWorklist : WAddinCommand
    {
        public override bool Enabled => Server?.IsReachable == true;

        protected override int ExecuteCommand()
        {
            if (!Connect(Server))
            {
                return -1;
            }
            ContextItems.Add("weldaVo.Worklist", Server.RestAgency.DocumentAgent.GetCheckedOutDocuments(new Dictionary<string, string[]>()));
            return 0;
        }
    }
}
