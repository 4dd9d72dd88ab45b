// Stand-in for Com.weldaVo.iwSingleton.LogoutInput of the sign-in library: the session to end.
namespace Com.weldaVo.iwSingleton
{
    /// <summary>A sign-out request: the REST base of the server and the session token.</summary>
    public class LogoutInput
    {
        public string HostUrl { get; set; }
        public string RegisteredExtensionID { get; set; }
        public string AppToken { get; set; }
    }
}
