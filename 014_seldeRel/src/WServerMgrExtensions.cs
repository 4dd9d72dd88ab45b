using weldaVo.IWInterfaces;
using weldaVo.iwObjects;

namespace seldeRel
{
    /// <summary>Signing in to the server of an object, over the server manager.</summary>
    public static class WServerMgrExtensions
    {
        /// <summary>Signs in (silently) to the server of the object ID ("DB1!2"); the server when it is signed in, else null.</summary>
        public static IWWeldaVoServer Connect2DocServerByID(this WServerMgr oServerMgr, string sObjectID)
        {
            IWWeldaVoServer oServer = dalveMex.ConnectionMgr.GetServerByID(sObjectID);
            return dalveMex.ConnectionMgr.SnapConnectToServer(oServer, true) ? oServer : null;
        }

        /// <summary>As Connect2DocServerByID for the object, on the named server when one is given.</summary>
        public static IWWeldaVoServer Connect2DocServerByWObject(this WServerMgr oServerMgr, IWObject oObject, string sServerName)
        {
            IWWeldaVoServer oServer = string.IsNullOrEmpty(sServerName) ? dalveMex.ConnectionMgr.GetServerByID(oObject?.ID) : oServerMgr.GetServerByServerName(sServerName);
            return dalveMex.ConnectionMgr.SnapConnectToServer(oServer, true) ? oServer : null;
        }
    }
}
