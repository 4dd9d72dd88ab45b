/*
 * Calls NgcUtility and NgCoAuthoringContext with documents built from JSON and no server. The
 * tests check which URLs and extensions qualify for cloud editing and which Office URI scheme each
 * extension gets. With the server option disabled, CanOpenInNgc is false unless a context created
 * with true is open. The tests also check how the locked_status letter maps to shared and
 * exclusive locks, and that the default ribbon tab round-trips through the current user's
 * registry, with any earlier value put back.
 */
using Com.weldaVo.iwCommandUtilities;
using Microsoft.Win32;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using Xunit;

namespace Com.weldaVo.iwCommandUtilities.Tests
{
    /// <summary>
    /// Cloud co-authoring decisions: which addresses and file types qualify, what an open
    /// co-authoring context decides, the lock states, and the default ribbon tab kept per user.
    /// </summary>
    public class CoAuthoringTests
    {
        /// <summary>
        /// Builds a checked-out document of the given extension and locked_status; every other
        /// field is fixed.
        /// </summary>
        private static WDocument Document(string extension, string lockStatus) =>
            new WDocument("{\"id\":\"DB!12.1\",\"database\":\"DB\",\"extension\":\"" + extension + "\",\"size\":2048,\"is_checked_out\":true,\"locked_status\":\"" + lockStatus + "\"}", "https://srv.example/");

        [Fact]
        public void CloudAddressesAndFileTypesDecideWhatOpensInTheCloud()
        {
            // A qualifying URL needs the m365 path segment and a supported extension, so .doc
            // fails, and so does a path without m365.
            Assert.True(NgcUtility.IsValidM365Url("https://srv.example/work/m365/DB/12/Brief.docx"));
            Assert.False(NgcUtility.IsValidM365Url("https://srv.example/work/m365/DB/12/Brief.doc"));
            Assert.False(NgcUtility.IsValidM365Url("https://srv.example/work/DB/12/Brief.docx"));
            // A local path is not an ngc file even with m365 in it, and out is then null; an
            // upper-case M365 URL qualifies, but its ngc file has no WDocument.
            Assert.False(NgcUtility.IsNgcFile(@"C:\work\m365\Brief.docx", out IWNgcFile none));
            Assert.Null(none);
            Assert.True(NgcUtility.IsNgcFile("https://srv.example/M365/Book.xlsx", out IWNgcFile ngc));
            Assert.Null(ngc.GetWDocument());
            // The scheme is chosen from the extension ignoring case, and an unmapped extension
            // gives an empty string.
            Assert.Equal("ms-word", NgcUtility.GetOfficeScheme("Report.DOCX"));
            Assert.Equal("ms-project", NgcUtility.GetOfficeScheme("plan.mpp"));
            Assert.Equal(string.Empty, NgcUtility.GetOfficeScheme("notes.txt"));
            // Supported extensions need the leading dot, and case is ignored.
            Assert.True(NgcUtility.IsSupportedNgcFile(".XLSM"));
            Assert.False(NgcUtility.IsSupportedNgcFile("doc"));
        }

        [Fact]
        public void WithoutTheServerOptionOnlyAnOpenCoAuthoringSaveAllowsOpeningInTheCloud()
        {
            WDocument doc = Document("docx", "N");
            // With no server option set, desktop cloud editing is disabled and CanOpenInNgc is
            // false outside a context.
            Assert.True(NgcUtility.IsM365ForDesktopDisabled());
            Assert.Equal("disabled", NgcUtility.GetNgcIntegrationConfig());
            Assert.Equal(30, NgcUtility.SaveMaximumRetryCount);
            Assert.False(NgcUtility.CanOpenInNgc(doc, IWEnumAttemptFileOperation.kActionOpen));

            // Contexts nest: the inner one created with true allows the open even for a null
            // document, and disposing it makes the outer one current again, whose
            // InCoAuthoringSave is false.
            using (NgCoAuthoringContext.Create(false))
            {
                Assert.False(NgcUtility.CanOpenInNgc(doc, IWEnumAttemptFileOperation.kActionOpen));
                using (NgCoAuthoringContext.Create(true))
                {
                    Assert.True(NgcUtility.CanOpenInNgc(null, IWEnumAttemptFileOperation.kActionOpen));
                }
                Assert.False(NgCoAuthoringContext.Context.InCoAuthoringSave);
            }
            // After the outer context is disposed, no context is current.
            Assert.Null(NgCoAuthoringContext.Context);
        }

        [Fact]
        public void LockStatusTellsSharedFromExclusiveLocks()
        {
            // n reads as a shared lock, N is not exclusive and E is; an empty status or a null
            // document is not a shared lock.
            Assert.True(NgcUtility.IsShareLock(Document("docx", "n")));
            Assert.False(NgcUtility.IsExclusiveLock(Document("docx", "N")));
            Assert.True(NgcUtility.IsExclusiveLock(Document("docx", "E")));
            Assert.False(NgcUtility.IsShareLock(Document("docx", "")));
            Assert.False(NgcUtility.IsShareLock(null));
        }

        [Fact]
        public void DefaultRibbonTabIsKeptPerUserAndRemovedByAnEmptyId()
        {
            const string key = @"SOFTWARE\weldaVo\Work\10.0\Common";
            // Keeps the user's current value so the finally block can restore it.
            object saved = Registry.CurrentUser.OpenSubKey(key)?.GetValue("DefaultRibbonTab");
            try
            {
                NgcUtility.SetDefaultRibbonTab("weldaVo.Tab");
                Assert.Equal("weldaVo.Tab", NgcUtility.GetDefaultRibbonTab());
                // Both null and an empty id remove the value, so the getter returns null.
                NgcUtility.SetDefaultRibbonTab(null);
                Assert.Null(NgcUtility.GetDefaultRibbonTab());
                NgcUtility.SetDefaultRibbonTab(string.Empty);
                Assert.Null(NgcUtility.GetDefaultRibbonTab());
            }
            finally
            {
                // If no value existed before, none is left, since the last set above removed it.
                if (saved != null)
                {
                    NgcUtility.SetDefaultRibbonTab(saved.ToString());
                }
            }
        }
    }
}
