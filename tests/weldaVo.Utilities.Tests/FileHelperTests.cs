/*
 * Checks FileUtil, UrlUtil and the INI functions of VelveMexNativeMethods against files in a temp
 * folder that each test creates and Dispose deletes. Each test runs its cases in sequence, with
 * fixed inputs and the exact results expected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using weldaVo.Utilities;
using Xunit;

namespace weldaVo.Utilities.Tests
{
    /// <summary>The path, link and INI rules of FileUtil, UrlUtil and VelveMexNativeMethods.</summary>
    public class FileHelperTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "utilities-" + Guid.NewGuid().ToString("N"));

        public FileHelperTests()
        {
            Directory.CreateDirectory(_root);
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        [Fact]
        public void PathRulesRefuseUnsafeTemporaryAndOldFiles()
        {
            // Only a rooted path passes: a relative path and one stepping out through ".." both
            // give false.
            Assert.True(FileUtil.IsPathSafe(Path.Combine(_root, "a.docx")));
            Assert.False(FileUtil.IsPathSafe("relative/a.docx"));
            Assert.False(FileUtil.IsPathSafe(Path.Combine(_root, "..", "a.docx")));

            string doc = Path.Combine(_root, "a.docx");
            // This file exists on disk, so its rejection by ShouldHandleLocalFile below comes from
            // its name, not from its absence.
            string owner = Path.Combine(_root, "~$a.docx");
            File.WriteAllText(doc, "x");
            File.WriteAllText(owner, "x");
            Assert.Equal(FileUtil.FileExistsResult.Exists, FileUtil.FileExists(doc));
            Assert.Equal(FileUtil.FileExistsResult.NotFound, FileUtil.FileExists(Path.Combine(_root, "b.docx")));

            var filter = new List<string> { ".docx" };
            // The file passes only with .docx in the filter and the current time; it fails with
            // another extension or with a reference time three days ahead.
            Assert.True(FileUtil.ShouldHandleLocalFile(new FileInfo(doc), true, filter, 2, DateTime.Now));
            Assert.False(FileUtil.ShouldHandleLocalFile(new FileInfo(owner), true, filter, 2, DateTime.Now));
            Assert.False(FileUtil.ShouldHandleLocalFile(new FileInfo(doc), true, new List<string> { ".xlsx" }, 2, DateTime.Now));
            Assert.False(FileUtil.ShouldHandleLocalFile(new FileInfo(doc), true, filter, 2, DateTime.Now.AddDays(3)));

            // Everything from the '!' after the file name is dropped, leaving the workbook path.
            Assert.Equal(@"C:\data\a.xlsx", FileUtil.JustFileOfLink(@"C:\data\a.xlsx!Sheet1!R1C1"));
            // With true, only the host remains, without scheme, port or path; GetHostUrl keeps
            // scheme and port but drops the path.
            Assert.Equal("srv.example", UrlUtil.GetRelativeUrl("https://srv.example:8443/api", true));
            Assert.Equal("https://srv.example:8443", UrlUtil.GetHostUrl("https://srv.example:8443/api/v2"));
            // A local file path is not accepted as a URL.
            Assert.False(UrlUtil.IsValidURL(doc, true));
        }

        [Fact]
        public void IniValuesAreWrittenReadListedAndRemoved()
        {
            string ini = Path.Combine(_root, "link.nrl");
            // The lengths the reads return are used to cut the buffer, so leftover characters from
            // earlier reads are not compared.
            var buffer = new char[256];

            // A nonzero return means the write succeeded; the file does not exist before this
            // call.
            Assert.NotEqual(0, VelveMexNativeMethods.WritePrivateProfileString("Version", "Latest", "Y", ini));
            VelveMexNativeMethods.WritePrivateProfileString("Server", "Name", "srv", ini);
            // Writing an existing key replaces its value, so Y becomes N.
            VelveMexNativeMethods.WritePrivateProfileString("Version", "Latest", "N", ini);

            // Section and key match without regard to case, so lower-case names read the value
            // written under Version and Latest.
            int length = VelveMexNativeMethods.GetPrivateProfileString("version", "latest", "", buffer, buffer.Length, ini);
            Assert.Equal("N", new string(buffer, 0, length));
            // A null section lists the section names, each followed by a NUL, in the order they
            // were first written.
            length = VelveMexNativeMethods.GetPrivateProfileString(null, null, "", buffer, buffer.Length, ini);
            Assert.Equal("Version\0Server\0", new string(buffer, 0, length));

            // A null value deletes the key, so the next read falls back to the default string.
            VelveMexNativeMethods.WritePrivateProfileString("Version", "Latest", null, ini);
            length = VelveMexNativeMethods.GetPrivateProfileString("Version", "Latest", "missing", buffer, buffer.Length, ini);
            Assert.Equal("missing", new string(buffer, 0, length));
        }
    }
}
