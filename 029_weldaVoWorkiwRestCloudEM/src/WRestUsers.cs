/*
 * Calls the "me" route of the cloud API. GET deserializes the answer into GetData, whose "data"
 * member becomes Item. POST sends an empty string body to the same route and returns a job
 * response. Both methods use the constant route kept in Operation, time the call with a stopwatch
 * and log the milliseconds.
 */
using System.Diagnostics.CodeAnalysis;
using weldaVo.Utilities;
using System.Runtime.Serialization;

namespace weldaVo.Work.iwRestCloudEM
{
    /// <summary>
    /// Summary description for WRestUsers
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class WRestUsers : WRestCloudEMApiBase
    {
        private const string OPERATION = "me";
        #region Ctor

        public WRestUsers()
        {
            Operation = OPERATION;
        }
        #endregion

        #region Members

        private string Operation { get; set; }

        #endregion
        #region Public Methods

        /// <summary>
        /// Create and call get rest-api for users/me
        /// </summary>
        /// <returns></returns>
        public GetData Get()
        {
            Log.TraceEnter();

            var sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            // Whatever the base Get returns, including null, is handed back unchanged.
            GetData response = Get<GetData>(Operation, Query);

            sw.Stop();
            Log.Debug(string.Format("performance: {0} ms", sw.ElapsedMilliseconds));
            Log.TraceExit();
            return response;
        }

        /// <summary>
        /// Create and call post rest-api for users/me
        /// </summary>
        /// <returns></returns>
        public WRestResponseContracts.JobPostResponseContract Post()
        {
            Log.TraceEnter();

            var sw = new System.Diagnostics.Stopwatch();
            sw.Start();

            // Using string as the request type with "" as the value makes the body an empty
            // string; how that is serialized is decided by the base Post.
            WRestResponseContracts.JobPostResponseContract response = Post<string,
                WRestResponseContracts.JobPostResponseContract>(
                Operation, "");

            sw.Stop();
            Log.Debug(string.Format("performance: {0} ms", sw.ElapsedMilliseconds));
            Log.TraceExit();
            return response;
        }

        #endregion

        /// <summary>
        /// WRestTenantOptions.Get also uses this type as its result, so changing the "data" mapping
        /// or Item's type affects both routes.
        /// </summary>
        [DataContract]
        public class GetData
        {
            [DataMember(Name = "data")]
            public WRestResponseContracts.UserStatusData Item
            {
                get;
                set;
            }
        }

        [DataContract]
        public class PostData
        {
            [DataMember(Name = "path")]
            public string Path { get; set; }
        }
    }
}
