using System;
using Newtonsoft.Json.Linq;

namespace Com.weldaVo.iwCommandUtilities.Tests
{
    /// <summary>
    /// The document-server stand-in (tests/Shared) with a second user and a shared document added
    /// to its seed, registered as a server and signed in as ALICE.
    /// </summary>
    public sealed class WorkServerStandIn : global::weldaVo.TestSupport.WorkServerStandIn
    {
        public WorkServerStandIn() : base("StandIn" + Guid.NewGuid().ToString("N").Substring(0, 8), SharedDocumentSeed())
        {
            SignInServer();
        }

        private static JObject SharedDocumentSeed()
        {
            JObject seed = Seed();
            ((JArray)seed["users"]).Add(JObject.Parse("{'id':'BOB','password':'bob-pw','full_name':'Bob Example','email':'bob@example.test','preferred_database':'DB1'}"));
            ((JArray)seed["documents"]).Add(JObject.Parse("{'id':'DB1!3.1','parent_id':'DB1!2','name':'Contract','extension':'docx','author':'ALICE','default_security':'view',"
                + "'user_trustees':[{'id':'BOB','access':'read_write'}],'group_trustees':[{'id':'LAWYERS','access':'read'}],'content':'terms'}"));
            return seed;
        }
    }
}
