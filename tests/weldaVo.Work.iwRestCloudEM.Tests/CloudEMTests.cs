/*
 * Drives the cloud email-management connector against the shared StandIn fixture. Each test builds
 * a connector on the fixture's URL plus cem/v1/ and passes the fixture's current token. Calls that
 * change state return a job whose JobQuery is then waited on with GetJobStatus: 200 means success
 * here and 0 means a failed job. Each test enrols its own mailbox address, so enrolments and links
 * left on the shared fixture by one test don't mix with another's. The assembly attribute runs
 * tests one at a time, so ExpireTokens in one test can't cut into another's calls. Failures are
 * read back through LastReturnCode and LastResponse.
 */
using System.Linq;
using Xunit;

namespace weldaVo.Work.iwRestCloudEM.Tests
{
    /// <summary>
    /// The cloud email-management jobs through the connector and the resource classes, against
    /// the stand-in's service at cem/v1/, signed in as ALICE through the connection manager.
    /// </summary>
    public class CloudEMTests : IClassFixture<StandIn>
    {
        /// <summary>
        /// One fixture instance serves every test in the class, through xUnit's IClassFixture. Its
        /// server state, such as enrolments, links and tokens, carries over from test to test.
        /// </summary>
        private readonly StandIn _server;

        public CloudEMTests(StandIn server)
        {
            _server = server;
        }

        /// <summary>
        /// Gives a new connector on the versioned service path each time. The discovery test
        /// instead builds one on the bare URL, and discovery reports this cem/v1/ URL back.
        /// </summary>
        private IWCloudEMConnector Service() => WRestCloudEMConnector.CreateInstance(_server.Url + "cem/v1/");

        /// <summary>Enrols the mailbox for ALICE and waits for the job, as a caller does.</summary>
        private IWCloudEMConnector Enrolled(string mailbox)
        {
            IWCloudEMConnector cem = Service();
            // EnrollUserMailbox only starts a job. The helper waits on its JobQuery, and a status
            // other than 200 fails the calling test here rather than at a later, less clear
            // assertion.
            WRestResponseContracts.JobPostResponseData job = cem.EnrollUserMailbox(_server.Token, "ALICE", mailbox);
            Assert.Equal(200, cem.GetJobStatus(_server.Token, job.JobQuery));
            return cem;
        }

        /// <summary>
        /// Builds the link request for the linked-folder tests. The tests mutate the returned
        /// object (EditMode, WorkFolderID, DelaySync) between calls, so each call gives a new
        /// instance.
        /// </summary>
        private static MappedFolderInfo Link(string token, string mailbox) => new MappedFolderInfo
        {
            Token = token, MailboxID = mailbox, MailFolderGraphID = "AAMkFolder1", MailFolderID = "0000EF01",
            WorkFolderID = "DB1!2", WorkFolderPath = "Example Matter/Documents", FileAsPrivate = true
        };

        [Fact]
        public void DiscoveryGivesTheServiceOfTheMailbox()
        {
            IWCloudEMConnector cem = WRestCloudEMConnector.CreateInstance(_server.Url);
            // The address was never enrolled, so the single version found reports Enrolled false.
            // Its URL is the versioned service path, though the connector was built on the root.
            WRestResponseContracts.RespDiscoveryAPIData found = cem.GetDiscoveryAPI(_server.Token, _server.CustomerID, "new@example.test");

            Assert.Equal(_server.CustomerID, found.Location.CustomerId);
            Assert.Equal(_server.Url + "cem/v1/", found.Versions.Single().URL);
            Assert.False(found.Versions[0].Enrolled);
        }

        [Fact]
        public void EnrollmentSucceedsThroughItsChildJobsAndFailsWithAFailedChild()
        {
            IWCloudEMConnector cem = Enrolled("alice@example.test");
            WRestResponseContracts.EnrollmentData enrollment = cem.GetEnrollment(_server.Token).Item;
            // The enrolment maps each enrolled mailbox address to the user it was enrolled for.
            Assert.Equal("ALICE", enrollment.Enrollment.Mailboxes["alice@example.test"]);

            // NOBODY is not the seed's user ALICE, so the enrolment fails through its child job.
            // The job status comes back 0 rather than 200.
            WRestResponseContracts.JobPostResponseData failed = cem.EnrollUserMailbox(_server.Token, "NOBODY", "nobody@example.test");
            Assert.Equal(0, cem.GetJobStatus(_server.Token, failed.JobQuery));
        }

        [Fact]
        public void AnEnrolledUserIsActivated()
        {
            IWCloudEMConnector cem = Enrolled("alice.me@example.test");
            Assert.True(cem.GetUsers(_server.Token).Enrolled);
            // Enrolment alone leaves the user enrolled but not activated. Activation is a separate
            // job, checked next.
            Assert.False(cem.IsUserActivated(_server.Token));

            Assert.Equal(200, cem.GetJobStatus(_server.Token, cem.ActivateUser(_server.Token).JobQuery));
            Assert.True(cem.IsUserActivated(_server.Token));
        }

        [Fact]
        public void TenantOptionsComeFromTheEnrollment()
        {
            IWCloudEMConnector cem = Service();
            // Get() on the resource class takes no token, so the connector's AuthToken is set
            // before the connector is handed over.
            cem.AuthToken = _server.Token;
            WRestResponseContracts.TenantOptions options = new WRestTenantOptions("ALICE") { Connector = cem }.Get().Item.Options;

            Assert.Equal(_server.CustomerID, options.FirmId);
            // The expected suffix includes its leading space.
            Assert.Equal(" (linked)", options.LinkedFolderSuffix);
        }

        [Fact]
        public void ALinkedFolderIsAddedListedChangedSyncedAndDeleted()
        {
            // A mailbox of its own keeps the folder list here down to this test's single link,
            // which Single() relies on.
            const string mailbox = "alice.links@example.test";
            IWCloudEMConnector cem = Enrolled(mailbox);
            MappedFolderInfo link = Link(_server.Token, mailbox);
            Assert.Equal(200, cem.GetJobStatus(_server.Token, cem.CreateALinkedFolder(link).JobQuery));

            WRestResponseContracts.LinkedFilingFolder listed = cem.GetAllLinkedFolders(_server.Token, mailbox).Folders.Single();
            Assert.Equal("DB1!2", listed.Target.FolderId);
            Assert.True(listed.Options.FileAsPrivate);
            Assert.False(listed.Broken);

            // With EditMode set, the same CreateALinkedFolder call changes the existing link
            // instead of adding a second; Single() below confirms this. The new target DB1!404 is
            // then reported Broken, where DB1!2 was not.
            link.EditMode = true;
            link.WorkFolderID = "DB1!404";
            Assert.Equal(200, cem.GetJobStatus(_server.Token, cem.CreateALinkedFolder(link).JobQuery));
            // Reads through the WRestLinkedFolders resource class, given the connector, instead of
            // calling the connector directly.
            WRestResponseContracts.LinkedFilingFolder changed = new WRestLinkedFolders { Connector = cem }.Get(mailbox).Folders.Single();
            Assert.Equal("DB1!404", changed.Target.FolderId);
            Assert.True(changed.Broken);

            // With DelaySync set, the sync job still succeeds and leaves a
            // NextScheduledSyncDateTime on the link.
            link.DelaySync = true;
            Assert.Equal(200, cem.GetJobStatus(_server.Token, cem.SyncALinkedFolder(link).JobQuery));
            Assert.NotNull(cem.GetLinkedFolder(_server.Token, mailbox, link.MailFolderGraphID).Folder.NextScheduledSyncDateTime);

            // Unlinking takes the link out of Folders and reports it in DeletedFolders under its
            // MailFolderGraphID.
            Assert.Equal(200, cem.GetJobStatus(_server.Token, cem.UnLinkALinkedFolder(_server.Token, mailbox, link.MailFolderGraphID).JobQuery));
            WRestResponseContracts.SyncLinkedFoldersGetData after = cem.GetAllLinkedFolders(_server.Token, mailbox);
            Assert.Empty(after.Folders);
            Assert.Equal(link.MailFolderGraphID, after.DeletedFolders.Single().Id);
        }

        [Fact]
        public void FilingIsRetriedForTheMailbox()
        {
            IWCloudEMConnector cem = Enrolled("alice.retry@example.test");
            // RetryFiling takes a key kind and a value, here mailbox_id and the address. The job
            // it returns is categorised filing-retry.
            WRestResponseContracts.JobPostResponseData job = cem.RetryFiling(_server.Token, "mailbox_id", "alice.retry@example.test");

            Assert.Equal("filing-retry", job.JobCategory);
            Assert.Equal(200, cem.GetJobStatus(_server.Token, job.JobQuery));
        }

        [Fact]
        public void AnExpiredTokenIsRefreshedAndTheCallRepeated()
        {
            IWCloudEMConnector cem = Enrolled("alice.refresh@example.test");
            string stale = _server.Token;
            // After ExpireTokens the old token is refused. The connector renews its token, repeats
            // the call, and keeps the new token in AuthToken, so GetUsers still succeeds.
            _server.ExpireTokens();
            Assert.True(cem.GetUsers(stale).Enrolled);
            Assert.NotEqual(stale, cem.AuthToken);

            stale = cem.AuthToken;
            // The renewed token is expired in turn. A job call must renew again, giving yet
            // another AuthToken.
            _server.ExpireTokens();
            Assert.NotNull(cem.RetryFiling(stale, "mailbox_id", "alice.refresh@example.test"));
            Assert.NotEqual(stale, cem.AuthToken);
        }

        [Fact]
        public void AServerErrorGivesNoResultAndKeepsItsStatusAndReply()
        {
            IWCloudEMConnector cem = Service();
            // The connector never gets AuthToken here; only the link carries the token. The
            // mailbox was never enrolled, so the service answers 404 and the call returns null.
            Assert.Null(cem.CreateALinkedFolder(Link(_server.Token, "stranger@example.test")));

            Assert.Equal(404, cem.LastReturnCode);
            // The reply body kept in LastResponse names the mailbox that was refused.
            Assert.Contains("stranger@example.test", cem.LastResponse);
        }
    }
}
