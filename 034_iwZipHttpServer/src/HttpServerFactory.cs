using System.Diagnostics.CodeAnalysis;

namespace iwZipHttpServer
{
    public static class HttpServerFactory
    {
        /// <summary>
        /// Only IconServerSingleUse and IWLServer use address and port. A port of 0 stays 0 for the
        /// icon server but becomes 17871 for IWLServer. FullServer and unknown types ignore both
        /// arguments.
        /// </summary>
        public static IHttpServer GetInstance(HttpServerType type, string address = null, int port = 0) 
        {
            switch (type)
            {
                case HttpServerType.FullServer:
                    return new iwZipHttpServer();

                case HttpServerType.IconServerSingleUse:
                    address = address ?? "http://localhost";

                    return (new iwZipHttpServer(new IResponseHandler[] { new iwUserPhotoHandler() }, new WNetHttpListener(), address, port, true));

                case HttpServerType.IWLServer:
                    address = address ?? "http://127.0.0.1";
                    port = (port == 0) ? 17871 : port;

                    return (new iwZipHttpServer(new IResponseHandler[] { new iwIWLResponseHandler() }, new WMonoHttpListener(), address, port, false));

                default:
                    return new iwZipHttpServer();
            }
        }
    }
}
