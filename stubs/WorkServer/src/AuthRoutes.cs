// Part of the document-server stand-in (stubs/WorkServer): sign-in, session and server-info routes.
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;
using Newtonsoft.Json.Linq;

namespace WorkServer
{
    /// <summary>
    /// The plain sign-in the stand-in sign-in library calls (the product's sign-in service is not
    /// rebuilt): user name and password checked against the seeded users, answered with a token
    /// in the X-Auth-Token cookie, header and body, and the URLs the client needs after login.
    /// Also the session's API description (RestApiJsonData), logout, the web-app version and
    /// admin routes that expire every token (so the client's 401 → relogin path can run) or
    /// replace each token at its next use (so the client takes a new token from Set-Cookie).
    /// </summary>
    public static class AuthRoutes
    {
        public static void Register(Router router)
        {
            router.Add("POST", Router.Api + "session/login", Login, anonymous: true);
            router.Add("GET", Router.Api + "session/logout", Logout);
            router.Add("GET", "weldavo/api", Api);
            router.Add("GET", "work/web/version-info", call => call.Data(new JObject { ["version"] = Assembly.GetExecutingAssembly().GetName().Version.ToString() }));
            router.Add("POST", "admin/expire-tokens", call => call.Data(new JObject { ["expired"] = call.Store.ExpireTokens() }), anonymous: true);
            router.Add("POST", "admin/rotate-tokens", call => call.Data(new JObject { ["rotating"] = call.Store.RotateTokens() }), anonymous: true);
        }

        /// <summary>POST work/api/v2/session/login with JSON {user_id, password} or the same as a form.</summary>
        private static void Login(Call call)
        {
            string user, password;
            if (call.ContentType.StartsWith("application/x-www-form-urlencoded"))
            {
                var form = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(call.Body));
                user = form["user_id"] ?? form["username"];
                password = form["password"];
            }
            else
            {
                JToken body = call.Json;
                user = (string)body["user_id"] ?? (string)body["username"];
                password = (string)body["password"];
            }
            string token = call.Store.Login(user, password);
            if (token == null)
            {
                throw new ApiException(401, "login_failed", "unknown user or wrong password");
            }
            JObject record = call.Store.FindUser(user);
            string library = (string)record["preferred_database"] ?? (string)call.Store.Items("libraries").FirstOrDefault()?["id"];
            call.Header("Set-Cookie", Call.TokenName + "=" + token + "; Path=/; HttpOnly");
            call.Header(Call.TokenName, token);
            call.Data(new JObject
            {
                ["auth_token"] = token,
                ["user_id"] = record["id"],
                ["customer_id"] = call.Store.CustomerId,
                ["preferred_library"] = library,
                ["server_url"] = call.Url(string.Empty),
                ["app_base_url"] = call.Url("work/"),
                ["rest_api_base_url"] = call.Url(Router.Api),
                ["customer_rest_endpoint"] = call.Url(Router.Customer.Replace("{customer}", call.Store.CustomerId)),
                ["rest_api_version"] = "2.0"
            });
        }

        private static void Logout(Call call)
        {
            call.Store.Logout(call.Token);
            call.Data(new JObject { ["logged_out"] = call.UserId });
        }

        /// <summary>GET weldavo/api: the RestApiJsonData the client parses after login.</summary>
        private static void Api(Call call)
        {
            call.Data(new JObject
            {
                ["auth_status"] = "authenticated",
                ["user"] = new JObject
                {
                    ["id"] = call.User["id"],
                    ["full_name"] = call.User["full_name"],
                    ["email"] = call.User["email"],
                    ["customer_id"] = call.Store.CustomerId
                },
                ["work"] = new JObject
                {
                    ["preferred_library"] = call.User["preferred_database"],
                    ["libraries"] = new JArray(call.Store.Items("libraries").Select(l => new JObject
                    {
                        ["alias"] = l["id"],
                        ["type"] = l["type"],
                        ["region"] = l["region"]
                    }))
                }
            });
        }
    }
}
