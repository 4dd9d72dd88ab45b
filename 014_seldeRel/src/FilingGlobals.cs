/*
 * Holds the process-wide server manager and the last server resolved by SnapConnect, and turns
 * object IDs of the form "id!dmsId" into server objects. SnapConnect stores its lookup in the
 * shared m_oServer and logs in only when needed. GetRestClientFromObjectID uses the same lookup,
 * asks the manager to connect, and returns the server's REST client only once the server is
 * online.
 */
namespace seldeRel
{
    public class FilingGlobals
    {
        public static weldaVo.iwObjects.WServerMgr g_serverMgr = weldaVo.iwObjects.WServerMgr.Instance;

        /// <summary>
        /// Overwritten by every SnapConnect call, including with null when no object ID is given.
        /// </summary>
        public static weldaVo.IWInterfaces.IWWeldaVoServer m_oServer = null;

        /// <summary>
        /// Attempts to connect to the server specified by the provided object ID.
        /// </summary>
        /// <param name="objectID">weldaVo object ID</param>
        /// <param name="bSilentLogin">Indicates whether login is silent or interactive.</param>
        /// <returns>True if connected; false otherwise.</returns>
        public static bool SnapConnect(string objectID = null, bool bSilentLogin = false)
        {
            weldaVo.Utilities.Log.TraceEnter();
            try
            {
                m_oServer = !string.IsNullOrEmpty(objectID) ? GetWeldaVorServerObjectID(objectID) : null;
                // Login is attempted only for a found server that is not online and is reachable.
                // The return code and error text from AutoLogin are not checked; the result comes
                // from IsConnected below.
                if (m_oServer != null && weldaVo.IWInterfaces.IWEnumConnectionMode.eOnline != m_oServer.IsConnected && m_oServer.IsReachable)
                {
                    m_oServer.AutoLogin(out int nRetCode, out string sErrorString, bSilentLogin);
                }
            }
            catch (System.Exception ex)
            {  // PROD LOG
                weldaVo.iwObjects.WProdCloudLog.PublishException(weldaVo.Utilities.ExceptionType.Error, ex, "SnapConnect - 3");
            }

            weldaVo.Utilities.Log.TraceExit();

            if (m_oServer == null)
            {
                return false;
            }

            return (weldaVo.IWInterfaces.IWEnumConnectionMode.eOnline == m_oServer.IsConnected);
        }

        public static weldaVo.IWInterfaces.IWWeldaVoServer GetWeldaVorServerObjectID(string objID)
        {
            weldaVo.IWInterfaces.IWWeldaVoServer oServer = null;
            weldaVo.iwObjects.WServerMgr serverMgr = g_serverMgr; //Now using the global GetIWInfo default mgr

            if (string.IsNullOrEmpty(objID)) { return null; }

            string dmsId = "";
            // The ID is split at the first '!', so "abc!xyz" becomes WObject("abc", "xyz"). With
            // no '!', or a '!' in the first position, delPos is not positive and null is returned.
            int delPos = objID.IndexOf('!');
            if (delPos > 0)
            {
                var id1 = objID.Substring(0, delPos);
                dmsId = objID.Substring(delPos + 1);

                weldaVo.iwObjects.WObject wObj = new weldaVo.iwObjects.WObject(id1, dmsId);
                oServer = serverMgr.GetServer(wObj);
            }

            return oServer;
        }

        public static weldaVo.IWInterfaces.IiClientV2 GetRestClientFromObjectID(string objID)
        {
            weldaVo.IWInterfaces.IiClientV2 restClient = null;
            if (string.IsNullOrEmpty(objID) || null == g_serverMgr) { return null; }

            weldaVo.IWInterfaces.IWWeldaVoServer oServer = GetWeldaVorServerObjectID(objID);
            if (oServer != null)
            {
                // The state is checked again after the connect attempt, so a failed connect
                // returns null rather than a client for an offline server.
                if (oServer.IsConnected != weldaVo.IWInterfaces.IWEnumConnectionMode.eOnline)
                {
                    g_serverMgr.Connect2DocServerByID(objID);
                }

                if (oServer.IsConnected == weldaVo.IWInterfaces.IWEnumConnectionMode.eOnline)
                {
                    restClient = oServer.RestService;
                }
            }

            return restClient;
        }
    }
}
