using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;

namespace dalveMex
{
    /// <summary>
    /// The filing parts' view of the servers of this client (WServerMgr): the current (preferred)
    /// server, the server of an object or library, signing in, and the current token.
    /// </summary>
    public static class ConnectionMgr
    {
        public static IWServerMgr ServerMgr => WServerMgr.Instance;

        public static IWWeldaVoServer CurrentServer => WServerMgr.Instance.PreferredServer;

        /// <summary>
        /// The server of an object ID ("DB1!2"): the one that has its library, else (before any
        /// sign-in tells the libraries) the preferred server.
        /// </summary>
        public static IWWeldaVoServer GetServerByID(string sObjectID)
        {
            string sDatabase = WIDManager.DatabaseOf(sObjectID);
            if (string.IsNullOrEmpty(sDatabase))
            {
                return null;
            }
            return WServerMgr.Instance.GetBestMatchedServer(sDatabase, null, out bool _) ?? CurrentServer;
        }

        /// <summary>The server that has the library (the first when several have it); null when none.</summary>
        public static IWWeldaVoServer GetServerByDatabase(string sDatabase, out bool bAmbiguous)
        {
            return WServerMgr.Instance.GetBestMatchedServer(sDatabase, null, out bAmbiguous);
        }

        /// <summary>The REST client of the object's server once it is signed in; null otherwise.</summary>
        public static IiClientV2 GetRestClientByObjectID(string sObjectID)
        {
            IWWeldaVoServer oServer = GetServerByID(sObjectID);
            if (oServer != null && !oServer.Connected)
            {
                SnapConnectToServer(oServer, true);
            }
            return oServer != null && oServer.Connected ? oServer.RestService : null;
        }

        public static bool IsServerConnected(string sObjectID)
        {
            return GetServerByID(sObjectID)?.Connected ?? false;
        }

        /// <summary>Signs in to the server (silently when asked); true when it is signed in afterwards.</summary>
        public static bool SnapConnectToServer(IWWeldaVoServer oServer, bool bSilent)
        {
            if (oServer == null)
            {
                return false;
            }
            if (!oServer.Connected)
            {
                oServer.AutoLogin(out int nReturnCode, out string sError, bSilent);
                if (nReturnCode != 0)
                {
                    Log.Warn($"sign-in to {oServer.Display_name} failed ({nReturnCode}): {sError}");
                }
            }
            return oServer.Connected;
        }

        /// <summary>The token of the current server; with bForceRefresh a new one is asked for first.</summary>
        public static string GetToken(bool bForceRefresh)
        {
            IWWeldaVoServer oServer = CurrentServer;
            if (oServer == null || !SnapConnectToServer(oServer, true))
            {
                return null;
            }
            if (bForceRefresh)
            {
                oServer.RestService.RefreshToken();
            }
            return oServer.RestService.Token?.ToString();
        }
    }
}
