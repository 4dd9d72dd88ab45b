using dalveMex;
using weldaVo.TestSupport;
using weldaVo.iwObjects;

namespace weldaVo.Work.iwRestCloudEM.Tests
{
    /// <summary>
    /// The document-server stand-in (tests/Shared) with the seed (user ALICE), made the preferred
    /// server while the tests run.
    /// </summary>
    public sealed class StandIn : WorkServerStandIn
    {
        public StandIn() : base("CloudEMTests")
        {
            WServerMgr.Instance.SetPreferredServer(Server);
        }

        /// <summary>ALICE's current token, from the connection manager.</summary>
        public string Token => ConnectionMgr.GetToken(false);

        public string CustomerID => ConnectionMgr.CurrentServer.CustomerID;

        /// <summary>Drops every token on the stand-in; the next call with the old one gets 401.</summary>
        public void ExpireTokens() => Admin("expire-tokens");
    }
}
