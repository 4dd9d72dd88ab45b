/*
 * Keeps a lowercased list of every registered server URL and answers exact-match lookups,
 * reloading the list whenever the server count differs from the cached count.
 */
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using System.Collections.Generic;

namespace iwZipHttpServer
{
internal class RegisteredServerURLs
{
    private readonly WServerMgr serverMgr;
    private List<string> registeredServers;

    public RegisteredServerURLs()
    {
        serverMgr = WServerMgr.Instance;
        registeredServers = GetRegisteredServerUrls();
    }

    public bool Contains(string origin)
    {
        // A change that keeps the count equal, such as swapping one server for another, does not
        // trigger a reload.
        if (registeredServers.Count != serverMgr.AllServers.Count)
        {
            registeredServers = GetRegisteredServerUrls();
        }

        return registeredServers.Contains(origin);
    }

    private List<string> GetRegisteredServerUrls()
    {
        List<string> serverList = new List<string>();
        IWWeldaVoServers servers = serverMgr.AllServers;
        if (servers != null) 
        {
            foreach (IWWeldaVoServer server in servers)
            {
                serverList.Add(server.Url.ToLowerInvariant().TrimEnd(new char[] { '/' }));
            }
        }
        return serverList;
    }
}
}
