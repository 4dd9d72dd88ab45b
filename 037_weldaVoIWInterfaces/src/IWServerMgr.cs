/*
 * Holds the known servers, their option groups and a preferred server, and exposes
 * PreferredServerChanged for listeners. GetServerByDatabase can match several servers for one
 * database and flags that through isAmbiguous; its servers argument defaults to null.
 */
using System;

namespace weldaVo.IWInterfaces
{
    /// <summary>The servers the application knows, and the preferred one.</summary>
    public interface IWServerMgr
    {
        IWWeldaVoServers AllServers { get; }
        IWOptions Options { get; }
        IWWeldaVoServer PreferredServer { get; }
        event EventHandler PreferredServerChanged;
        void Clear();
        IWWeldaVoServer GetServer(IWObject wObject);
        IWWeldaVoServers GetServerByDatabase(string database, out bool isAmbiguous, IWWeldaVoServers servers = null);
    }
}
