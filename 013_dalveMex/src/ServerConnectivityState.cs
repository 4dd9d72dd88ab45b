/*
 * Remembers which servers were connected, keyed by display name, and reports a server that has
 * become connected since that snapshot. Update rebuilds the snapshot from the connection manager's
 * server list. StateChanged compares the live list against the snapshot without changing it, so
 * callers must call Update to accept the new state. Exceptions in either method are swallowed.
 */
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using System.Collections.Generic;

namespace dalveMex
{
    public class ServerConnectivityState
    {
        private Dictionary<string, bool> ServerConnections = new Dictionary<string, bool>();

        public ServerConnectivityState()
        {
            Update();
        }

        public void Update()
        {
            try
            {
                // A fresh dictionary replaces the old one, so servers no longer listed drop out.
                // If an exception occurs, the partly filled map is kept.
                ServerConnections = new Dictionary<string, bool>();
                IWWeldaVoServers iWWeldaVos = ConnectionMgr.ServerMgr?.AllServers;
                if (iWWeldaVos != null)
                {
                    foreach (IWWeldaVoServer server in iWWeldaVos)
                    {
                        WWeldaVoServer webserver = server as WWeldaVoServer;
                        // Only the first entry per display name is recorded.
                        if (webserver != null && !ServerConnections.ContainsKey(server.Display_name))
                        {
                            ServerConnections.Add(webserver.Display_name, webserver.Connected);
                        }
                    }
                }
            }
            catch
            {
                // supress
            }
        }

        public bool StateChanged(out IWWeldaVoServer returnServer)
        {
            returnServer = null;
            try
            {
                // The cast to WWeldaVoServers yields null for other collection types, which then
                // reports no change.
                WWeldaVoServers iWWeldaVos = ConnectionMgr.ServerMgr?.AllServers as WWeldaVoServers;
                if (iWWeldaVos != null)
                {
                    foreach (IWWeldaVoServer server in iWWeldaVos)
                    {
                        WWeldaVoServer webserver = server as WWeldaVoServer;
                        // Reports the first connected server that is missing from the snapshot or
                        // recorded there as disconnected. A server that went from connected to
                        // disconnected is never reported.
                        if (webserver != null && webserver.Connected &&
                            (!ServerConnections.ContainsKey(server.Display_name)
                                || (ServerConnections.ContainsKey(server.Display_name)
                                     && !ServerConnections[webserver.Display_name])))
                        {
                            returnServer = server;
                            return true;
                        }
                    }
                }
            }
            catch
            {
                // supress
            }
            return false;
        }
    }
}
