// Part of the document-server stand-in (stubs/WorkServer): user routes.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace WorkServer
{
    /// <summary>
    /// users/me, users/{id} and the user search by query and e-mail address (SearchUserBySmtpAddress).
    /// </summary>
    public static class UserRoutes
    {
        public static void Register(Router router)
        {
            router.Add("GET", Router.Library + "users/me", call => call.Data(call.Store.UserView(call.User, call.Library)));
            router.Add("GET", Router.Library + "users/{id}", call =>
                call.Data(call.Store.UserView(call.Store.FindUser(call["id"]) ?? throw ApiException.NotFound("user " + call["id"]), call.Library)));
            router.Add("GET", Router.Library + "users", Search);
        }

        /// <summary>GET users?query=&amp;email=: email matches exactly, query matches id, name or e-mail.</summary>
        private static void Search(Call call)
        {
            string email = call.Q("email");
            string query = call.Q("query");
            var users = call.Store.Items("users").Where(u =>
                (email == null || string.Equals((string)u["email"], email, StringComparison.OrdinalIgnoreCase))
                && (query == null || email != null || Store.Matches(u["id"], query) || Store.Matches(u["full_name"], query) || Store.Matches(u["email"], query)));
            call.List(users.Select(u => call.Store.UserView(u, call.Library)));
        }
    }
}
