using System;
using System.Threading;
using Com.weldaVo.iwSingleton;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;

namespace weldaVo.TestSupport
{
    /// <summary>
    /// The stand-in server as the client finds it: a server entry under the server manager's key
    /// (HKCU) named ServerName, and the sign-in settings set to ALICE. Dispose removes the entry
    /// and puts the user's own sign-in settings back.
    /// </summary>
    public class WorkServerStandIn : StandInServer
    {
        private readonly string[] _userSignIn;
        private IWWeldaVoServer _signedIn;

        public WorkServerStandIn(string serverName, JObject seed = null, string root = null) : base(seed, root)
        {
            ServerName = serverName;
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(WAppToken.SignInKey))
            {
                _userSignIn = new[] { key?.GetValue("User") as string, key?.GetValue("Password") as string };
            }
            SignInAs("ALICE", "alice-pw");
            Register(Url);
        }

        public string ServerName { get; }

        /// <summary>The server object SignInServer signed in, else the server manager's of this name.</summary>
        public IWWeldaVoServer Server => _signedIn ?? WServerMgr.Instance.GetServerByServerName(ServerName);

        /// <summary>Points the server entry at this address (e.g. a proxy before the stand-in); the server manager reads the entries again.</summary>
        public void Register(string url)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(WServerMgr.ServersKey + "\\" + ServerName))
            {
                key.SetValue("Url", url);
            }
            WServerMgr.Instance.Clear();
        }

        public void SignInAs(string user, string password)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(WAppToken.SignInKey))
            {
                key.SetValue("User", user);
                key.SetValue("Password", password);
            }
        }

        /// <summary>Signs the server manager's server object in (trying for ten seconds) and keeps it as Server; throws when it can't be.</summary>
        public void SignInServer()
        {
            IWWeldaVoServer server = Server;
            string error = null;
            for (int i = 0; i < 100; i++, Thread.Sleep(100))
            {
                if (server.AutoLogin(out _, out error, true) == 0)
                {
                    _signedIn = server;
                    return;
                }
            }
            throw new InvalidOperationException("sign-in at the stand-in failed: " + error);
        }

        public override void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(WServerMgr.ServersKey + "\\" + ServerName, false);
            Registry.CurrentUser.DeleteSubKeyTree(WAppToken.SignInKey, false);
            if (_userSignIn[0] != null)
            {
                SignInAs(_userSignIn[0], _userSignIn[1] ?? string.Empty);
            }
            WServerMgr.Instance.Clear();
            base.Dispose();
        }
    }
}
