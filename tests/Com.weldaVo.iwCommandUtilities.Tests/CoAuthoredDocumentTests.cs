/*
 * Works against the server fixture, whose seed adds a second user and the shared document DB1!3.1.
 * Document fetches each document anew through the REST document agent and wraps it as a
 * VelveMexDocument. The tests check out a local copy, reject check-ins that are not allowed, check
 * the edited copy in as version 2 and commit a view history. They also build the iwl link, a
 * custom verb link and an nrl file, and turn the document's security into a Permissions map.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Com.weldaVo.iwCommandUtilities;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using WeldaVoWork.Extension.CoAuthor;
using Xunit;

namespace Com.weldaVo.iwCommandUtilities.Tests
{
    /// <summary>
    /// A document handed to a co-authoring session, against the document-server stand-in: checked
    /// out to a local file and checked in as a new version, its links, and its sharing permissions.
    /// </summary>
    public class CoAuthoredDocumentTests : IClassFixture<WorkServerStandIn>
    {
        private readonly IWWeldaVoServer _server;

        public CoAuthoredDocumentTests(WorkServerStandIn stand)
        {
            _server = stand.Server;
        }

        /// <summary>
        /// Each call reads the server again, so a check-out or check-in made through one instance
        /// shows on the next.
        /// </summary>
        private VelveMexDocument Document(string id) =>
            (VelveMexDocument)VelveMexDocument.CreateInstance(_server.RestAgency.DocumentAgent.GetDocument(new WObject("DB1", id)), _server);

        /// <summary>
        /// Records what ConvertSecurityToPermissions writes: the public and view setters, and one
        /// access right per user email.
        /// </summary>
        private sealed class Permissions : Dictionary<string, VelveMexAccessRight>, IfVelveMexUserPermissions
        {
            public bool Public { get; private set; }
            public bool View { get; private set; }
            public bool PublicPermission { set => Public = value; }
            public bool ViewPermission { set => View = value; }
            /// <summary>
            /// Hides Dictionary.Add so a repeated email replaces its right instead of throwing.
            /// </summary>
            public new void Add(string email, VelveMexAccessRight right) => this[email] = right;
        }

        [Fact]
        public void CheckedOutCopyIsCheckedInAsANewVersionOnlyWhenFree()
        {
            string path = Path.Combine(Path.GetTempPath(), "coauthor-" + Guid.NewGuid().ToString("N") + ".txt");
            try
            {
                VelveMexDocument doc = Document("DB1!1.1");
                File.WriteAllText(path, "draft");
                // Checking in a document that is not checked out throws InvalidDataException.
                Assert.Throws<InvalidDataException>(() => doc.CheckinAsNewVersionFrom(path));
                // CheckoutTo overwrites the draft at path with the server content, which starts
                // with Welcome.
                doc.CheckoutTo(path, "co-authoring");
                Assert.StartsWith("Welcome", File.ReadAllText(path));

                // A fresh read shows the server recorded the check-out to this path for the
                // signed-in user.
                VelveMexDocument checkedOut = Document("DB1!1.1");
                Assert.True(checkedOut.IsCheckedOutByMe);
                Assert.Equal(path, checkedOut.CheckedoutPath);
                // A missing source file throws ArgumentException, and the check-out stays in place
                // for the check-in below.
                Assert.Throws<ArgumentException>(() => checkedOut.CheckinAsNewVersionFrom(path + ".missing"));

                File.WriteAllText(path, "edited together");
                // Checking in the edited file creates version 2 and frees the document on the
                // server.
                IfVelveMexDocument version = checkedOut.CheckinAsNewVersionFrom(path, "co-authored");
                Assert.Equal(2, version.Version);
                Assert.False(Document("DB1!1.1").IsCheckedOut);
                checkedOut.CoAuthorAddViewHistory("viewed in the session");
                // CommitLoadedHistories returns 200 once the view history queued above is
                // committed.
                Assert.Equal(200, checkedOut.CommitLoadedHistories());
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void LinksAndPermissionsFollowTheServerAndTheDocumentSecurity()
        {
            VelveMexDocument doc = Document("DB1!3.1");
            var link = (VelveMexDocumentLink)doc.DocumentLink;
            // The link carries the server display name, library, number and version, so DB1!3.1
            // becomes lib=DB1, num=3, ver=1.
            Assert.Equal("iwl:dms=" + _server.Display_name + "&lib=DB1&num=3&ver=1", link.Iwl);
            // CustomIwl appends the verb and the parameter; the null middle argument adds nothing
            // at the end.
            Assert.EndsWith("&verb=WFileOpenCmd&param=x", link.CustomIwl("WFileOpenCmd", null, "x"));
            // Nrl is a path to a file whose first line is the server name and whose second
            // addresses session, database and number,version.
            string[] nrl = File.ReadAllLines(link.Nrl);
            Assert.Equal(_server.Display_name, nrl[0]);
            Assert.Equal("!nrtdms:0:!session:" + _server.Display_name + ":!database:DB1:!document:3,1:", nrl[1]);

            // The stale entry is gone afterwards, so the map is cleared before filling. The view
            // default sets View, the read-write user trustee and the author each get read-write,
            // and the read-only group trustee adds no entry, giving two.
            var permissions = new Permissions { ["stale@example.test"] = VelveMexAccessRight.CO_READ };
            doc.ConvertSecurityToPermissions(permissions);
            Assert.True(permissions.View);
            Assert.False(permissions.Public);
            Assert.Equal(2, permissions.Count);
            Assert.Equal(VelveMexAccessRight.CO_READ_WRITE, permissions["bob@example.test"]);
            Assert.Equal(VelveMexAccessRight.CO_READ_WRITE, permissions["alice@example.test"]);
        }

        [Fact]
        public void APublicDocumentWithoutTrusteesGivesPublicAccessAndTheAuthor()
        {
            // DB1!1.1 has no trustees and counts as public, so the author with read-write is the
            // only entry.
            var permissions = new Permissions();
            Document("DB1!1.1").ConvertSecurityToPermissions(permissions);
            Assert.True(permissions.Public);
            Assert.Equal(VelveMexAccessRight.CO_READ_WRITE, Assert.Single(permissions).Value);
        }
    }
}
