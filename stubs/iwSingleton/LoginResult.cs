// Stand-in for Com.weldaVo.iwSingleton.LoginResult of the sign-in library: the session a sign-in opened.
namespace Com.weldaVo.iwSingleton
{
    /// <summary>
    /// The result of a sign-in: the token (empty on failure, with LastError and LastErrorCode),
    /// the server's REST addresses, the user and library, and the server's api and users/me
    /// answers as JSON text.
    /// </summary>
    public class LoginResult
    {
        public string Token { get; set; }
        public bool LoginCancelled { get; set; }
        public string LastError { get; set; } = string.Empty;
        public int LastErrorCode { get; set; }
        public LOGINTYPE LoginType { get; set; }
        public string RestApiBaseUri { get; set; }
        public string CustomerRestEndPoint { get; set; }
        public string AppBaseUri { get; set; }
        public string RestApiVersion { get; set; }
        public string PreferredLibrary { get; set; }
        public string UserId { get; set; }
        public string RestApiJsonData { get; set; }
        public string RestUserMeJsonData { get; set; }
    }
}
