using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using weldaVo.iwObjects;

namespace weldaVo.Work.Link
{
    public abstract partial class LinkHandler<T> where T : class
    {
        /// <summary>
        /// Reads the servers of the settings and signs in, silently, to each one without a
        /// session, so that the link's server can be matched by its libraries and the link's user
        /// checked against the signed-in one. A server that can't be reached stays signed out.
        /// </summary>
        protected virtual void InitServerManager()
        {
            foreach (IWWeldaVoServer server in WServerMgr.InstanceEx.AllServers)
            {
                if (!server.Connected)
                {
                    server.AutoLogin(out int returnCode, out string errorMessage, true);
                    Log.Debug($"sign-in to {server.Display_name}: {returnCode} {errorMessage}");
                }
            }
        }
    }
}
