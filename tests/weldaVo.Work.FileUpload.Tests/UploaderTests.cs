/*
 * Drives the upload jobs of Uploader end to end: each test writes temp files with ShareServer.File
 * and runs its body through Ui.Run, so the awaits resume on the UI thread. The tests then read
 * what the share service holds through ShareServer.Get. A parent of "null" asks for attachments to
 * a new draft email, whose ID replaces ParentID; a library ID such as "DB1!2" uploads plain files
 * into that folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace weldaVo.Work.FileUpload.Tests
{
    /// <summary>
    /// The secure-send jobs through Uploader and the share client against the stand-in.
    /// </summary>
    public class UploaderTests
    {
        /// <summary>
        /// Each fetch opens a share session of its own, so it does not depend on the uploader's
        /// session.
        /// </summary>
        static JObject Email(string id) => ShareServer.Get("emails/" + id);

        /// <summary>
        /// Names are sorted so that the order in which uploads finish does not matter.
        /// </summary>
        static string[] Names(JObject email) => email["attachments"].Select(a => (string)a["name"]).OrderBy(n => n).ToArray();

        [Fact]
        public void TwoFilesBecomeASecureMessage()
        {
            string a = ShareServer.File("brief.docx", 3000), b = ShareServer.File("exhibit.pdf", 200000);
            Ui.Run(async () =>
            {
                using (var uploader = Ui.Uploader("null"))
                {
                    await uploader.AddAttachments(new[] { a, b });
                    Assert.Equal(TaskStatus.RanToCompletion, uploader.Status);
                    Assert.NotEqual("null", uploader.ParentID);

                    // The returned link is an absolute URL, so ShareServer.Get fetches it with no
                    // session headers.
                    string link = uploader.CreateSecureMessage(uploader.ParentID, "Papers", "bob@example.test", null, null, "see attached");

                    JObject message = ShareServer.Get(link);
                    Assert.Equal("Papers", (string)message["subject"]);
                    Assert.Equal(new[] { "brief.docx", "exhibit.pdf" }, Names(message));
                    Assert.Equal(200000, (long)message["attachments"].Single(x => (string)x["name"] == "exhibit.pdf")["size"]);

                    string html = File.ReadAllText(uploader.CreateHtmlFile("Alice", null, null, Path.GetDirectoryName(a)));
                    Assert.Contains("brief.docx", html);
                    // 200000 bytes / 1024 = 195.3125, shown rounded to two places as 195.31 KB.
                    Assert.Contains("195.31 KB", html);
                    Assert.Contains($"href=\"{link}\"", html);
                    Assert.Contains("Alice has sent you files securely from DB1", html);
                }
            });
        }

        [Fact]
        public void FilesUploadIntoAFolderAndAServerErrorFailsOnlyThatFile()
        {
            // Both files are named memo.txt; the second is expected to be stored as "memo (2).txt"
            // in the same folder.
            string a = ShareServer.File("memo.txt", 10), b = ShareServer.File("memo.txt", 20);
            Ui.Run(async () =>
            {
                using (var uploader = Ui.Uploader("DB1!2"))
                {
                    await uploader.AddFiles(new[] { a, b });
                    Assert.Equal(new[] { "memo.txt", "memo (2).txt" }, new[] { a, b }.Select(f => uploader.Tasks.Find(f).Result.name));
                    Assert.Equal("DB1!2", uploader.Tasks.Find(b).Result.ParentID);

                    // A folder ID that the server does not know: the test expects only this file's
                    // task to fault, with a null Result.
                    uploader.ParentID = "DB1!999";
                    string c = ShareServer.File("lost.txt", 5);
                    await uploader.AddFiles(new[] { c });
                    Assert.Equal(TaskStatus.Faulted, uploader.Tasks.Find(c).Status);
                    Assert.Null(uploader.Tasks.Find(c).Result);
                }
            });
        }

        [Fact]
        public void RemovingAnAttachmentDeletesItFromTheDraft()
        {
            string a = ShareServer.File("keep.txt", 100), b = ShareServer.File("drop.txt", 100);
            Ui.Run(async () =>
            {
                using (var uploader = Ui.Uploader("null"))
                {
                    await uploader.AddAttachments(new[] { a, b });
                    Assert.Equal(1, await uploader.RemoveAttachment(b));
                    Assert.Equal(new[] { "keep.txt" }, Names(Email(uploader.ParentID)));
                }
            });
        }

        [Fact]
        public void AnExpiredSessionIsRenewedAndTheUploadRepeated()
        {
            string a = ShareServer.File("one.txt", 100), b = ShareServer.File("two.txt", 100);
            int signIns = 0;
            Ui.Run(async () =>
            {
                // The counting getJwt expects two sign-ins: the first one, and one more after the
                // tokens expire.
                using (var uploader = Ui.Uploader("null", () => { signIns++; return ShareServer.SignIn(); }))
                {
                    await uploader.AddAttachments(new[] { a });
                    ShareServer.ExpireTokens();
                    await uploader.AddAttachments(new[] { b });
                    Assert.Equal(2, signIns);
                    Assert.Equal(new[] { "one.txt", "two.txt" }, Names(Email(uploader.ParentID)));
                }
            });
        }

        [Fact]
        public void AFailedDraftIsReplacedByANewOneOnTheNextUploadAndRetry()
        {
            string a = ShareServer.File("first.txt", 100), b = ShareServer.File("second.txt", 100);
            int calls = 0;
            Ui.Run(async () =>
            {
                // The first sign-in is refused, so the upload that was to make the draft fails.
                using (var uploader = Ui.Uploader("null", () => calls++ == 0 ? "not-a-token" : ShareServer.SignIn()))
                {
                    // The refused first sign-in faults only a's task; b still ends up in a draft,
                    // which ParentID then names.
                    await uploader.AddAttachments(new[] { a, b });
                    Assert.Equal(TaskStatus.Faulted, uploader.Tasks.Find(a).Status);
                    Assert.Equal(new[] { "second.txt" }, Names(Email(uploader.ParentID)));

                    // Retry is expected to put first.txt into that same new draft.
                    await uploader.Retry(a);
                    Assert.Equal(new[] { "first.txt", "second.txt" }, Names(Email(uploader.ParentID)));
                }
            });
        }

        [Fact]
        public void ACanceledUploadLeavesNothingOnTheServer()
        {
            // 8 MiB is large enough that the upload is still running when Cancel is called.
            string big = ShareServer.File("big.bin", 8 * 1024 * 1024), small = ShareServer.File("small.txt", 10);
            Ui.Run(async () =>
            {
                using (var uploader = Ui.Uploader("null"))
                {
                    await uploader.AddAttachments(new[] { small });
                    Task adding = uploader.AddAttachments(new[] { big });
                    uploader.Tasks.Cancel(big);
                    // Awaiting the canceled batch is expected to complete without throwing,
                    // leaving a null Result and only small.txt on the draft.
                    await adding;
                    Assert.Null(uploader.Tasks.Find(big).Result);
                    Assert.Equal(new[] { "small.txt" }, Names(Email(uploader.ParentID)));
                }
            });
        }
    }
}
