/*
 * Issues a GET to the "enrollment" route and returns the answer as WRestUsers.GetData, whose
 * "data" member holds user status data, then logs the elapsed milliseconds. The route has no
 * placeholders, so Operation keeps the constant set in the constructor.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using weldaVo.Utilities;
using static weldaVo.Work.iwRestCloudEM.WRestUsers;

namespace weldaVo.Work.iwRestCloudEM
{
    /// <summary>
    /// Summary description for WRestTenantOptions
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class WRestTenantOptions : WRestCloudEMApiBase
    {
        private const string OPERATION = "enrollment";
        #region Ctor

        public WRestTenantOptions(string sUserID)
        {
            Operation = OPERATION;
        }
        #endregion

        #region Members

        private string Operation { get; set; }

        #endregion
        #region Public Methods

        /// <summary>
        /// Create and call get rest-api for enrollment
        /// </summary>
        /// <returns></returns>
        public WRestUsers.GetData Get()
        {
            Log.TraceEnter();

            var sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            // The result type is WRestUsers.GetData, not the nested GetData declared below, so
            // this call deserializes into the same shape as the "me" call.
            WRestUsers.GetData response = Get<WRestUsers.GetData>(Operation, Query);

            sw.Stop();
            Log.Debug(string.Format("performance: {0} ms", sw.ElapsedMilliseconds));
            Log.TraceExit();
            return response;
        }

        #endregion

        [DataContract]
        public class GetData
        {
            [DataMember(Name = "data")]
            public WRestResponseContracts.UserStatusData Item
            {
                get;
                protected set;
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
