/*
 * Event argument types for server requests: the base carries the request type and a settable
 * Handled flag, and two subclasses add data for IWL requests and REST SDK requests.
 */
using System;

using weldaVo.IWInterfaces;

namespace iwZipHttpServer
{
    public class WHttpServerRequestEventArgs : EventArgs
        {
            public EHttpServerRequest RequestType { get; set; }
            public bool Handled { get; set; }
        }

        public class WHttpServerIwlRequestEventArgs : WHttpServerRequestEventArgs
        {
            public IWContextItems Context { get; set; }
        }

        public class WHttpServerRestSdkRequestEventArgs : WHttpServerRequestEventArgs
        {
            public string ExtensionId { get; set; }
            public string HttpEndPoint { get; set; }
            public string HttpMethod { get; set; }
            public string HttpBody { get; set; }
            public int RemoteEndPointProcessId { get; set; }
            public string RemoteEndPointProcessName { get; set; }
            /// <summary>
            /// ReturnCode and Response sit beside the request fields, so one object carries both
            /// the request and the reply values.
            /// </summary>
            public System.Net.HttpStatusCode ReturnCode { get; set; }
            public string Response { get; set; }
        }
}
