using System;
using weldaVo.TestSupport;
using weldaVo.iwObjects;

namespace WeldaVo.Server.Rest.Service.Tests
{
    /// <summary>
    /// The document-server stand-in (tests/Shared) as this project's server, started once in this
    /// process with the seed (library DB1, user ALICE).
    /// </summary>
    public sealed class StandIn : WorkServerStandIn
    {
        public new const string ServerName = "RestServiceTests";

        public StandIn() : base(ServerName)
        {
        }

        /// <summary>A REST client signed in as ALICE, the way the server object makes it.</summary>
        public iClientV2 Client()
        {
            var client = new iClientV2();
            client.Initialize(Url + WWeldaVoServer.RestApiPath, Url, null, null);
            if (client.AutoLogin() != 0)
            {
                throw new InvalidOperationException("sign-in failed: " + client.LastError);
            }
            return client;
        }
    }
}
