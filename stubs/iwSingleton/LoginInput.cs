// Stand-in for Com.weldaVo.iwSingleton.LoginInput of the sign-in library: what a sign-in asks for.
namespace Com.weldaVo.iwSingleton
{
    /// <summary>A sign-in request: the server address, the kind of sign-in and the calling extension.</summary>
    public class LoginInput
    {
        public LOGINTYPE LoginType { get; set; }
        public bool SilentLogin { get; set; }
        public bool SilentAuth { get; set; }
        public string RegisteredExtensionID { get; set; }
        /// <summary>The server address, e.g. http://127.0.0.1:18930/.</summary>
        public string HostUrl { get; set; }
    }
}
