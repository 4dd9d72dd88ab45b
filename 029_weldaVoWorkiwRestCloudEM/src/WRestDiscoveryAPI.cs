/*
 * Fetches the discovery record for one customer mailbox. The constructor fixes the request path
 * from the customer and mailbox IDs, and Get times a single GET and returns the response wrapper.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

using weldaVo.Utilities;

using Newtonsoft.Json;

namespace weldaVo.Work.iwRestCloudEM
{
    [ExcludeFromCodeCoverage]
    public class WRestDiscoveryAPI : WRestCloudEMApiBase
    {
        private const string OPERATION = @"cem/api/customers/{0}/mailboxes/{1}";
        public WRestDiscoveryAPI(string sCustomerID, string sMailbox)
        {
            // Customer "c1" and mailbox "m1" give the path "cem/api/customers/c1/mailboxes/m1"; a
            // null argument becomes an empty segment.
            Operation = string.Format(OPERATION, sCustomerID, sMailbox);
        }

        #region Local properties
        private string Operation
        {
            get;
            set;
        }
        #endregion

        public GetData Get(string sCustomerID)
        {
            Log.TraceEnter();

            // The argument is only checked here, because the constructor already fixed the path;
            // passing a different ID doesn't change which record is read.
            if (string.IsNullOrEmpty(sCustomerID))
            {
                Log.TraceExit();
                return null;
            }
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            GetData oItem = base.Get<GetData>(Operation, Query);
            stopWatch.Stop();

            Log.Debug($@"performance: {stopWatch.ElapsedMilliseconds} ms");
            Log.TraceExit();

            return oItem;
        }

        [DataContract]
        public class GetData
        {
            [DataMember(Name = "data")]
            public WRestResponseContracts.RespDiscoveryAPIData Data
            {
                get;
                protected set;
            }
        }
    }
}
