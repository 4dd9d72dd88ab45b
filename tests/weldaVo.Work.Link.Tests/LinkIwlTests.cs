/*
 * Tests LinkIwl.Parse on iwl: links made up of &-separated name=value pairs. dms gives the server;
 * lib, num and the optional ver form a document ID such as "DB1!12.3". verb selects the managed
 * command, and without verb the command depends on the flag passed to CreateInstance. latest sets
 * AlwaysLatestVersion, and other pairs are kept as custom properties.
 */
using weldaVo.IWInterfaces;
using Xunit;

namespace weldaVo.Work.Link.Tests
{
    /// <summary>
    /// Reading iwl links: the server, the document, the command (a bare verb is one of
    /// weldaVo.iwCommands; none opens the document, protected unless editing is allowed), the
    /// latest-version choice and the other values as custom properties; links that name no
    /// server, library or number are refused.
    /// </summary>
    public class LinkIwlTests
    {
        [Fact]
        public void LinkNamesServerDocumentCommandAndValues()
        {
            // true is the flag that, with no verb, gives the protected open command.
            LinkBase link = LinkIwl.CreateInstance(true);
            // The param value is percent-encoded: %3A decodes to ":" and %2C to ",".
            Assert.True(link.Parse("iwl:dms=srv.example:8443&lib=DB1&num=12&ver=3&verb=WUpdaterRxCmd&param=message%3Acheck_update%2Cupdate_channel%3ABeta"));

            Assert.Equal("srv.example:8443", link.Server);
            Assert.Equal(LinkBase.ELinkTargetType.Document, link.LinkTarget);
            IWObject target = link.LinkTargetObjects.Item(0);
            // lib=DB1, num=12 and ver=3 form "DB1!12.3".
            Assert.Equal("DB1!12.3", target.ID);
            Assert.Equal("DB1", target.Database);
            Assert.Equal("srv.example:8443", target.ServerName);
            // A bare verb gets the "weldaVo.iwCommands." prefix.
            Assert.Equal("weldaVo.iwCommands.WUpdaterRxCmd", link.ManagedCommand);
            Assert.Equal("message:check_update,update_channel:Beta", link.CustomProperties["param"]);
            // With no latest pair the value is -1; latest=Y gives 1 and latest=N gives 0.
            Assert.Equal(-1, link.AlwaysLatestVersion);
        }

        [Fact]
        public void WithoutAVerbTheLinkOpensTheDocumentProtectedUnlessEditingIsAllowed()
        {
            LinkBase isProtected = LinkIwl.CreateInstance(true);
            Assert.True(isProtected.Parse("iwl:dms=srv&lib=DB1&num=5&latest=Y"));
            Assert.Equal("weldaVo.iwCommands.WProtectedFileOpenCmd", isProtected.ManagedCommand);
            // Without ver, the ID has no version part: "DB1!5".
            Assert.Equal("DB1!5", isProtected.LinkTargetObjects.Item(0).ID);
            Assert.Equal(1, isProtected.AlwaysLatestVersion);

            LinkBase edit = LinkIwl.CreateInstance(false);
            Assert.True(edit.Parse("iwl:dms=srv&lib=DB1&num=5&ver=1&latest=N"));
            Assert.Equal("weldaVo.iwCommands.WShellFileOpenCmd", edit.ManagedCommand);
            Assert.Equal(0, edit.AlwaysLatestVersion);

            LinkBase other = LinkIwl.CreateInstance(true);
            Assert.True(other.Parse("iwl:dms=srv&lib=DB1&num=5&ver=1&verb=Vendor.Commands.Print"));
            // A verb that already has dots is kept as written.
            Assert.Equal("Vendor.Commands.Print", other.ManagedCommand);
        }

        [Fact]
        public void LinksWithoutServerLibraryOrNumberAreRefused()
        {
            // Only text that starts with iwl: is accepted; the same link inside an http URL is
            // refused.
            Assert.False(LinkIwl.CreateInstance(true).Parse("http://srv/iwl:dms=srv&lib=DB1&num=1"));
            Assert.False(LinkIwl.CreateInstance(true).Parse("iwl:lib=DB1&num=1&ver=1"));
            Assert.False(LinkIwl.CreateInstance(true).Parse("iwl:dms=srv&num=1&ver=1"));
            // This link has no num, so a verb is not enough to make it valid.
            Assert.False(LinkIwl.CreateInstance(true).Parse("iwl:dms=srv&lib=DB1&verb=WLogoutCmd"));
            Assert.False(LinkIwl.CreateInstance(true).Parse(null));
        }
    }
}
