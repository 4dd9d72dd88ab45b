using System;
using weldaVo.IWInterfaces;
using WeldaVoWork.Extension.CoAuthor;

namespace Com.weldaVo.iwCommandUtilities
{
    /// <summary>A library of a server, named in links by the server's display name and its own.</summary>
    public class VelveMexLibrary : IfVelveMexLibrary
    {
        private readonly IWWeldaVoServer _server;

        public VelveMexLibrary(IWWeldaVoServer server, string name)
        {
            _server = server;
            Name = name;
        }

        public string Name { get; }

        public string ServerName
        {
            get { return _server.Display_name; }
        }

        /// <summary>Settable factory, so callers can swap in another implementation of IfVelveMexLibrary.</summary>
        public static Func<IWWeldaVoServer, string, IfVelveMexLibrary> CreateInstance { get; set; } =
            (IWWeldaVoServer server, string name) => new VelveMexLibrary(server, name);
    }
}
