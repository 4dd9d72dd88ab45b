// Stand-in for Com.weldaVo.iwSingleton.WAppToken of the sign-in library. The product's sign-in
// service (with its sign-in window) is not rebuilt: this signs in to the document server with the
// user name and password in the settings, HKCU\Software\weldaVo\Work\10.0\Client\SignIn, values
// "User" and "Password", by POST work/api/v2/session/login, then reads weldavo/api and users/me.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Com.weldaVo.iwSingleton
{
    /// <summary>Gets and ends sessions (tokens) on a document server.</summary>
    public static class WAppToken
    {
        public const string SignInKey = @"Software\weldaVo\Work\10.0\Client\SignIn";
        private const string TokenName = "X-Auth-Token";

        /// <summary>
        /// Signs in to the server at HostUrl. On failure the token is empty and LastError and
        /// LastErrorCode tell why (the HTTP status, or -1 when there was no answer).
        /// </summary>
        public static LoginResult GetToken(LoginInput input)
        {
            var result = new LoginResult();
            string user, password;
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SignInKey, false))
            {
                user = key?.GetValue("User") as string;
                password = key?.GetValue("Password") as string;
            }
            if (string.IsNullOrEmpty(input?.HostUrl) || string.IsNullOrEmpty(user))
            {
                result.LastErrorCode = -1;
                result.LastError = string.IsNullOrEmpty(user) ? $"no user name in HKCU\\{SignInKey}" : "no server address";
                return result;
            }
            string host = input.HostUrl.EndsWith("/") ? input.HostUrl : input.HostUrl + "/";
            try
            {
                string token = null;
                string body = JsonConvert.SerializeObject(new { user_id = user, password });
                JObject login = JObject.Parse(Send("POST", host + "work/api/v2/session/login", null, body, response => token = response.Headers[TokenName]));
                JToken data = login["data"];
                token = token ?? (string)data["auth_token"];
                result.UserId = (string)data["user_id"];
                result.PreferredLibrary = (string)data["preferred_library"];
                result.RestApiBaseUri = (string)data["rest_api_base_url"];
                result.CustomerRestEndPoint = (string)data["customer_rest_endpoint"];
                result.AppBaseUri = (string)data["app_base_url"];
                result.RestApiVersion = (string)data["rest_api_version"];
                result.RestApiJsonData = Send("GET", host + "weldavo/api", token, null, null);
                string customer = result.CustomerRestEndPoint.EndsWith("/") ? result.CustomerRestEndPoint : result.CustomerRestEndPoint + "/";
                result.RestUserMeJsonData = Send("GET", customer + "libraries/" + result.PreferredLibrary + "/users/me", token, null, null);
                result.LoginType = LOGINTYPE.Virtual;
                result.Token = token;
            }
            catch (WebException e)
            {
                result.LastErrorCode = e.Response is HttpWebResponse response ? (int)response.StatusCode : -1;
                result.LastError = ErrorText(e);
            }
            return result;
        }

        /// <summary>Ends the session on the server; HostUrl is the server's REST base.</summary>
        public static Task LogoutAppAsync(LogoutInput input)
        {
            return Task.Run(() =>
            {
                if (string.IsNullOrEmpty(input?.AppToken) || string.IsNullOrEmpty(input.HostUrl))
                {
                    return;
                }
                try
                {
                    Send("GET", (input.HostUrl.EndsWith("/") ? input.HostUrl : input.HostUrl + "/") + "session/logout", input.AppToken, null, null);
                }
                catch (WebException)
                {
                    // The session ends on the server by itself when it cannot be reached.
                }
            });
        }

        private static string Send(string method, string url, string token, string json, Action<WebResponse> onResponse)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            if (token != null)
            {
                request.Headers.Add(HttpRequestHeader.Cookie, TokenName + "=" + token);
            }
            if (json != null)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(json);
                request.ContentType = "application/json; charset=utf-8";
                request.ContentLength = bytes.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
            using (WebResponse response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                onResponse?.Invoke(response);
                return reader.ReadToEnd();
            }
        }

        private static string ErrorText(WebException e)
        {
            try
            {
                using (var reader = new StreamReader(e.Response.GetResponseStream()))
                {
                    return (string)JObject.Parse(reader.ReadToEnd())["error"]?["message"] ?? e.Message;
                }
            }
            catch (Exception)
            {
                return e.Message;
            }
        }
    }
}
