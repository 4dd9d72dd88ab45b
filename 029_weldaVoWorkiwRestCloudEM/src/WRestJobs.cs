/*
 * Polls one job by its query string. The constructor uses the query as the whole request path, and
 * Get returns the job data unwrapped from the "data" member, or null when nothing came back.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

using weldaVo.Utilities;

using Newtonsoft.Json;

namespace weldaVo.Work.iwRestCloudEM
{
    [ExcludeFromCodeCoverage]
    public class WRestJobs : WRestCloudEMApiBase
    {
        /// <summary>
        /// The template is just "{0}", so a query such as "jobs/42" becomes the path word for word.
        /// </summary>
        private const string OPERATION = @"{0}";


        public WRestJobs(string sJobQuery)
        {
            Operation = string.Format(OPERATION, sJobQuery);
        }

        #region Local properties
        private string Operation
        {
            get;
            set;
        }
        #endregion

        public WRestResponseContracts.JobGetResponseOnAcceptedData Get()
        {
            WRestResponseContracts.JobGetResponseOnAcceptedData oDataResponse = null;
            Log.TraceEnter();

            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            GetData oItem = base.Get<GetData>(Operation, Query);
            if (oItem != null)
            {
                oDataResponse = oItem.Data;
            }
            stopWatch.Stop();

            Log.Debug($@"performance: {stopWatch.ElapsedMilliseconds} ms");
            Log.TraceExit();

            return oDataResponse;
        }

        [DataContract]
        public class GetData
        {
            [DataMember(Name = "data")]
            public WRestResponseContracts.JobGetResponseOnAcceptedData Data
            {
                get;
                protected set;
            }
        }
    }
}
