/*
 * Reads and creates mailbox enrollments. Get sends a timed GET to the enrollment path and returns
 * its "data" wrapper. Post builds a request body holding one mailbox and returns the job data from
 * the reply.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

using weldaVo.Utilities;

using Newtonsoft.Json;

namespace weldaVo.Work.iwRestCloudEM
{
    [ExcludeFromCodeCoverage]
    public class WRestEnrollment : WRestCloudEMApiBase
    {
        private const string OPERATION = @"enrollment";
        private const string USER_ENROLLMENT = @"enrollment/me";

        public WRestEnrollment()
        {
            Operation = OPERATION; 
        }

        #region Local properties
        private string Operation
        {
            get;
            set;
        }
        #endregion

        public GetData Get()
        {
            Log.TraceEnter();            
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            GetData oItem = base.Get<GetData>(Operation, Query);
            stopWatch.Stop();
            Log.Debug($@"performance: {stopWatch.ElapsedMilliseconds} ms");
            Log.TraceExit();

            return oItem;
        }
        public WRestResponseContracts.JobPostResponseData Post(string sWorkID, string sMailboxID)
        {
            Log.TraceEnter();

            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            // Post clears Operation before sending, and the change stays on this instance, so a
            // later Get on the same object uses the empty value rather than the enrollment path.
            Operation = string.Empty;
            List<WRestResponseContracts.PostEnrollmentInput> oEnrollmentInput = new List<WRestResponseContracts.PostEnrollmentInput>();
            // The mailbox ID serves both as the entry's Id and as its owner's MailboxID, paired
            // with the work user ID.
            WRestResponseContracts.PostEnrollmentInput oEnrollment = new WRestResponseContracts.PostEnrollmentInput
            {
                Id = sMailboxID,
                Owner = new WRestResponseContracts.OwnerInfo
                {
                    WorkUserID = sWorkID,
                    MailboxID = sMailboxID
                }
            };
            oEnrollmentInput.Add(oEnrollment);
            // The body always carries an array of exactly one mailbox.
            WRestResponseContracts.PostEnrollmentData oEnrollmentData = new WRestResponseContracts.PostEnrollmentData
            {
                Mailboxes = oEnrollmentInput.ToArray()
            };

            // ?. returns null when the base call yields no contract, and the connector treats that
            // null as a failure.
            WRestResponseContracts.JobPostResponseData oResponsePostEnrollment = base.Post<WRestResponseContracts.PostEnrollmentData, WRestResponseContracts.JobPostResponseContract>(Operation, oEnrollmentData)?.Data;

            stopWatch.Stop();
            Log.Debug($@"performance: {stopWatch.ElapsedMilliseconds} ms");
            Log.TraceExit();

            return oResponsePostEnrollment;
        }

        [DataContract]
        public class GetData
        {
            [DataMember(Name = "data")]
            public WRestResponseContracts.EnrollmentData Item
            {
                get;
                protected set;
            }
        }
    }
}
