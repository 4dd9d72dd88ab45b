/*
 * Ties a secure-send panel to a REST client. Files passed to AddFiles become tasks in one
 * UploadTasks list and upload one after another, and their progress flows through ReportProgress
 * into the panel. User actions in the panel come back through its events to RemoveAttachment,
 * Retry, Process.Start and the clipboard. A REST call that fails for authorization refreshes the
 * token from getJWTToken and is repeated once. Completed results then feed CreateSecureMessage and
 * CreateHtmlFile, which turn them into a server-side email link or a local HTML page.
 */
using iwSecureSend;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace weldaVo.Work.FileUpload
{
    public partial class Uploader : IUploader
    {
        static readonly log4net.ILog LOG = log4net.LogManager.GetLogger("Worklog");
        string baseUrl;
        /// <summary>
        /// Supplies the JWT that RefreshToken exchanges for a new REST token.
        /// </summary>
        Func<string> getJWTToken;
        string api_version = "api/v2/";
        UploadTasks tasks = new UploadTasks();
        Share.Rest.IRestClient restClient;
        /// <summary>
        /// Retry creates a draft email only when this source exists and has faulted. It then
        /// replaces the source with one already completed with the new email id.
        /// </summary>
        TaskCompletionSource<string> createDraftEmail;
        /// <summary>
        /// Maps a lower-case extension to the text put into {PicturePosition} by CreateHtmlFile.
        /// The lookup is case-sensitive.
        /// </summary>
        readonly Dictionary<string, string> pictures = new Dictionary<string, string>()
        {
            { "ai","-1932px"},
            { "docx","-1512px"},
            { "xlsx","-1596px"},{ "pptx","-1092px"},{ "vsdx","-2184px"},
            { "doc","-1512px"},{ "xls","-1596px"},{ "ppt","-1092px"},{ "pdf", "-924px" },
            { "vsd", "-2184px"},{ "txt", "-1428px"},{ "zip", "-1680px"},
            { "png","-1008px"},{ "mp3", "-672px" },{ "jpeg", "-420px" },{ "jpg", "-420px" },{ "gif", "-252px" },{ "tif", "-1344px" },{ "html", "-336px"},{ "htm", "-336px"},{ "bmp", "-84px" },{ "rtf", "-1176px" },{ "rar", "-1764px" },
            { "eml", "-2100px" },{ "psd", "-2016px" },{ "mov", "-588px" },{ "generic", "-168px" }
        };
        public event EventHandler<Share.Rest.FileUploadEventArgs> TasksUpdated;
        /// <summary>
        /// The panel's expiration date starts SecureSendDaysToExpire days from now; with the option
        /// at 0, it is the current moment.
        /// </summary>
        public UserControl Control { get; } = new SecureSendPanel() { ExpirationDate = DateTime.Now.AddDays(Settings.SecureSendDaysToExpire) };
        readonly object parentIdLock = new object();
        Uploader(string baseUrl, Func<string> getToken)
        {
            this.baseUrl = baseUrl;
            getJWTToken = getToken;
        }
        /// <param name="getToken">the function which gets the JWT token</param>        
        /// <param name="iMaxShareExpiryTime">Maximum expiry time for shares indicated in days</param>
        public static IUploader Create(string baseUrl, Func<string> getToken,  bool supportWatermark = false, long iMaxShareExpiryTime = -1, bool enforceSharingRestricted = true)
        {
            // Builds the REST client for baseUrl and hooks the panel's remove, try-again, click
            // and copy-link events to this instance. A blank baseUrl throws UriFormatException.
            if (string.IsNullOrWhiteSpace(baseUrl))
            {
                throw new UriFormatException("baseUrl cannot be null or empty");
            }
            var uploader = new Uploader(baseUrl, getToken)
            {
                restClient = Share.Rest.iwRestClient.CreateInstance(baseUrl),
            };
            var sendPanel = uploader.Control as IiwSecureSendPanel;
            sendPanel.OnAttachmentRemove += uploader.OnAttachmentRemove;
            sendPanel.OnTryAgain += uploader.OnTryAgain;
            sendPanel.OnFileClicked += uploader.OnFileClicked;
            sendPanel.OnCopyLink += uploader.OnCopyLink;
            sendPanel.AllowAddWatermark = supportWatermark;
            sendPanel.MaxShareExpiryTime = iMaxShareExpiryTime;
            sendPanel.EnforceSharingRestricted = enforceSharingRestricted;
            // Sharing starts enabled only when restriction is not enforced and the Outlook option
            // does not restrict access by default. For example, enforceSharingRestricted false
            // with the option false gives true.
            sendPanel.AllowSharing = !enforceSharingRestricted && !Settings.SecureSendRestrictAccess;
            return uploader;
        }
        public string ParentID { get; set; }
        public IUploadTasks Tasks { get { return tasks; } }
        public System.Threading.Tasks.TaskStatus Status { get { return tasks.Status; } }

        /// <summary>
        /// Uploads or re-uploads one file by id, which is its path. An unknown id gets a new
        /// attachment task. A completed task is only marked uploaded and its cached Result is
        /// returned. A task in any state other than Faulted or Created returns null without further
        /// action. On an authorization failure the token is refreshed and the upload runs once
        /// more, and a second failure propagates.
        /// </summary>
        public async Task<Share.Rest.Document> Retry(string id)
        {
            Share.Rest.Document document = null;
            var task = tasks.Find(id);
            if (task==null)
            {
                task = tasks.Add<UploadAttachmentTask>(ParentID, id);
            }
            else
            {
                if (task.Status == TaskStatus.RanToCompletion)
                {
                    UI_Uploaded(id);
                    return task.Result;
                }
                //retryable states
                if (task.Status != TaskStatus.Faulted &&  task.Status != TaskStatus.Created)
                {
                    return null;
                }
            }
            var progress = new Progress<Share.Rest.FileUploadEventArgs>(ReportProgress);
            // A draft is created first, retrying once after a token refresh.
            if (createDraftEmail?.Task.Status == TaskStatus.Faulted)
            {
                string emailId = null;
                try
                {
                    emailId = await restClient?.CreateDraftEmailAsync();
                }
                catch (Exception e) when (Unauthorized(e))
                {
                    RefreshToken(restClient);
                    emailId = await restClient?.CreateDraftEmailAsync();
                }
                lock (parentIdLock)
                {
                    // The string "null" counts as a missing parent id, and only then are the
                    // uploader and the task moved to the new email id.
                    if (ParentID == "null" && emailId != null)
                    {
                        ParentID = emailId;
                        task.ParentID = ParentID;
                        createDraftEmail = new TaskCompletionSource<string>();
                        createDraftEmail.SetResult(emailId);
                    }
                }
            }
            try
            {
                task.ParentID = ParentID;
                document = await task.StartAsync(restClient, progress);
                UI_Uploaded(id);
                OnTasksUpdated(this, new Share.Rest.FileUploadEventArgs(id, 100));
            }
            catch (Exception e) when (Unauthorized(e))
            {
                RefreshToken(restClient);
                document = await task.StartAsync(restClient, progress);
                if (document != null)
                {
                    // TrySetResult leaves an already completed source unchanged.
                    createDraftEmail?.TrySetResult(document.ParentID);
                }
                UI_Uploaded(id);
                OnTasksUpdated(this, new Share.Rest.FileUploadEventArgs(id, 100));
            }
            return document;
        }

        /// <summary>
        /// Returns null without any call when there are no tasks or the last task has no result.
        /// Otherwise it asks the server for the email, passing the panel's sharing and watermark
        /// choices and the expiry from GetExpirationDate, and retries once after a token refresh.
        /// </summary>
        public string CreateSecureMessage(string emailId, string subject, string to, string cc, string bcc, string body)
        {
            string webLink = null;
            if (tasks.Count > 0 && tasks.Last().Result != null)
            {
                var panel = (IiwSecureSendPanel)Control;
                try
                {
                    webLink = restClient?.CreateEmail(emailId, subject, to, cc, bcc, body, GetExpirationDate(), panel.AllowSharing, panel.AddWatermark);
                }
                catch (Exception e) when (Unauthorized(e))
                {
                    RefreshToken(restClient);
                    webLink = restClient?.CreateEmail(emailId, subject, to, cc, bcc, body, GetExpirationDate(), panel.AllowSharing, panel.AddWatermark);
                }
            }
            return webLink;
        }

        /// <summary>
        /// Fills the email template with one link-template entry per uploaded task and writes it to
        /// Attachments.html, replacing any existing file. The file goes in directory, or in the
        /// temp folder when directory is null. When no task has a result, including an empty list,
        /// the method returns null and writes nothing. Blank templates are replaced by the embedded
        /// resources.
        /// </summary>
        public string CreateHtmlFile(string sender, string template, string linkTemplate, string directory)
        {
            string defaultPos = pictures["generic"];
            if (tasks.All(x => x.Result == null)) { return null; }
            if (string.IsNullOrWhiteSpace(template))
            {
                using (var reader = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("weldaVo.Work.FileUpload.EmailTemplate.htm")))
                {
                    template = reader.ReadToEnd();
                }
            }
            if (string.IsNullOrWhiteSpace(linkTemplate))
            {
                using (var reader = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("weldaVo.Work.FileUpload.AttachmentTemplate.htm")))
                {
                    linkTemplate = reader.ReadToEnd();
                }
            }
            string files = string.Empty;
            string linkToAttachments = string.Empty;
            string libraryName = string.Empty;
            foreach (var task in tasks)
            {
                var result = task.Result;
                if (result != null)
                {
                    // Replacing on the whole accumulated string still hits only the newly appended
                    // copy, because earlier entries have no placeholders left.
                    files += linkTemplate;
                    files = files.Replace("{FileName}", result.name);
                    files = files.Replace("{FileSize}", FormatFileSize(result.size));
                    try
                    {
                        // A null extension uses the generic entry. An extension not in the table,
                        // such as "PDF" in upper case, throws KeyNotFoundException and gets the
                        // default position below.
                        string pic = pictures[result.extension ?? "generic"];
                        files = files.Replace("{PicturePosition}", pic??defaultPos);
                    }
                    catch (KeyNotFoundException)
                    {
                        files = files.Replace("{PicturePosition}", defaultPos);
                    }
                    // Link and library are overwritten for each result, so the page uses those of
                    // the last uploaded task.
                    linkToAttachments = result.Link;
                    libraryName = result.library;
                }
            }

            if (!string.IsNullOrWhiteSpace(sender))
            {
                template = template.Replace("{SenderName}", sender);
            }
            else
            {
                // With no sender given, the name of the user running the process fills the
                // template.
                template = template.Replace("{SenderName}", Environment.UserName);
            }
            template = template.Replace("{SecureAttachments}", files);
            template = template.Replace("{BASEURL/UPLOAD_REQUEST_TOKEN}", linkToAttachments);
            template = template.Replace("{ShareLibrary}", libraryName);

            var content = new UTF8Encoding().GetBytes(template);
            var temp = Path.Combine(directory ?? Path.GetTempPath(), "Attachments.html");
            using (var strm = new FileStream(temp, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                strm.Write(content, 0, content.Length);
            }
            return temp;
        }

        /// <summary>
        /// Deletes an attachment on the server, drops it from the task list and the panel, and
        /// returns how many tasks remain. An unknown id is removed only from the panel. A finished
        /// upload is deleted on the server before it leaves the list, so a failed delete keeps it
        /// listed.
        /// </summary>
        public async Task<int> RemoveAttachment(string id)
        {
            var task = tasks.Find(id);
            if (task == null)
            {
                UI_RemoveAttachment(id);
                return tasks.Count;
            }
            var attachment = task.Result;
            try
            {
                if (attachment != null)
                {
                    await restClient.DeleteAttachmentAsync(attachment.ParentID, attachment.ID);
                }
                tasks.Remove(id);
                UI_RemoveAttachment(id);
                OnTasksUpdated(this, new Share.Rest.FileUploadEventArgs(id, 0));
                // An upload still in flight has no server id yet, so it is cancelled and, once it
                // has ended, its result is checked again and deleted if present.
                if(attachment == null && (task.Status == TaskStatus.Running || task.Status == TaskStatus.WaitingForActivation || task.Status == TaskStatus.WaitingToRun|| task.Status == TaskStatus.WaitingForChildrenToComplete))
                {
                    //attachment has not id yet(uploading), stop it, let it end and then delete it
                    task.Cancel();
                    do
                    {
                        // Polls once a second until the cancelled upload leaves every running or
                        // waiting state. The task is already out of the list, so only this loop
                        // still holds it.
                        await Task.Delay(1000);
                    } while (task.Status == TaskStatus.Running || task.Status == TaskStatus.WaitingForActivation || task.Status == TaskStatus.WaitingToRun || task.Status == TaskStatus.WaitingForChildrenToComplete);
                    attachment = task.Result;
                    if (attachment != null)
                    {
                        await restClient.DeleteAttachmentAsync(attachment.ParentID, attachment.ID);
                    }
                }
            }
            catch (Exception e) when (Unauthorized(e))
            {
                RefreshToken(restClient);
                await restClient.DeleteAttachmentAsync(attachment.ParentID, attachment.ID);
                tasks.Remove(id);
                UI_RemoveAttachment(id);
            }
            return tasks.Count;
        }

        /// <summary>
        /// Needs ParentID to be set. Every file is first shown in the panel and added as a task,
        /// and only then are the files uploaded in order, one at a time. For a missing file,
        /// FileInfo.Length throws FileNotFoundException before any upload starts.
        /// </summary>
        public async Task AddFiles(ICollection<string> files)
        {
            if (string.IsNullOrWhiteSpace(ParentID))
            {
                throw new ArgumentException("ParentID is not set", "ParentID");
            }
            var startedTasks = new List<IUploadTask>();
            foreach (var file in files)
            {                
                var info = new FileInfo(file);
                UI_AddAttachment(file, info.Name, info.Length);
                var task = tasks.Add<UploadTask>(ParentID, file);
                startedTasks.Add(task);
            }
            //process one at a time, since all the attachments need the same parent id
            foreach (var task in startedTasks)
            {
                var progress = new Progress<Share.Rest.FileUploadEventArgs>(ReportProgress);
                try
                {
                    try
                    {
                        await task.StartAsync(restClient, progress);
                    }
                    catch (Exception e) when (Unauthorized(e))
                    {
                        RefreshToken(restClient);
                        await task.StartAsync(restClient, progress);
                    }
                }
                catch (Exception e)
                {
                    // The error is logged and the loop moves on, so one bad file does not stop the
                    // others and the caller never sees the error.
                    LOG.Error($"failed to upload \"{task.File}\"", e);                    
                }
            }
        }

        /// <summary>
        /// Raised with 100 after a successful Retry and with 0 after RemoveAttachment.
        /// </summary>
        protected virtual void OnTasksUpdated(object sender, Share.Rest.FileUploadEventArgs e)
        {
            TasksUpdated?.Invoke(sender, e);
        }
        void OnFileClicked(object sender, string id)
        {
            try
            {
                var task = tasks.Find(id);
                if(task !=null)
                {
                    // Removing the API segment from baseUrl gives the address that, with a
                    // fragment of library, "doc" and parent id, is handed to Process.Start. Any
                    // error is only logged.
                    string whurl = baseUrl.Replace(api_version, string.Empty);
                    Process.Start($"{whurl}#{task.Result?.library}/doc/{task.Result?.ParentID}");
                }                
            }
            catch(Exception E)
            {
                LOG.Error("OnFileClicked", E);
            }
        }
        /// <summary>
        /// Handles the panel's try-again event as an async void method, which has no task to carry
        /// errors. It marks the item pending, retries it with the current ParentID and adopts the
        /// parent id of the returned document. Any exception is caught here and marks the item
        /// failed.
        /// </summary>
        async void OnTryAgain(object sender, string id)
        {
            try
            {
                var task = tasks.Find(id);
                if (task != null)
                {
                    task.ParentID = ParentID;
                }
                UI_Pending(id);
                var document = await Retry(id);
                if (document != null)
                {
                    ParentID = document.ParentID;
                }
            }
            catch (Exception ex)
            {
                UI_Failed(id);
                LOG.Error($"failed to upload {id}", ex);
            }
        }
        async void OnAttachmentRemove(object sender, string id)
        {
            try
            {
                await RemoveAttachment(id);
            }
            catch(Exception E)
            {
                LOG.Error($"failed to remove {id}", E);
            }
        }
        void OnCopyLink(object sender, string id)
        {
            // The clipboard changes only for a task with an uploaded result and a non-blank link.
            var document = tasks.Find(id)?.Result;
            if (!string.IsNullOrWhiteSpace(document?.Link))
            {
                Clipboard.SetText(document?.Link);
            }
        }

        /// <summary>
        /// Called through Progress&lt;T&gt;, which posts to the synchronization context captured
        /// when Retry or AddFiles created it.
        /// </summary>
        void ReportProgress(Share.Rest.FileUploadEventArgs value)
        {
            Trace.WriteLine($"Uploading progress {Path.GetFileName(value.File)} {value.ProgressPercentage}%");
            UI_UpdateProgress(value.File, value.ProgressPercentage);
        }
        [ExcludeFromCodeCoverage]
        void UI_AddAttachment(string id, string fileName, long fileSize)
        {
            ((IiwSecureSendPanel)Control).AddAttachment(id, fileName, fileSize);
        }
        [ExcludeFromCodeCoverage]
        void UI_RemoveAttachment(string id)
        {
            ((IiwSecureSendPanel)Control).RemoveAttachment(id);
        }
        [ExcludeFromCodeCoverage]
        void UI_UpdateProgress(string id, int percentProgress)
        {
            ((IiwSecureSendPanel)Control).UpdateProgress(id, percentProgress);
        }
        [ExcludeFromCodeCoverage]
        void UI_Uploaded(string id)
        {
            // Uploaded and Pending marshal through Control.Invoke, which needs the control's
            // handle. The other UI helpers call the panel directly.
            var panel = (IiwSecureSendPanel)Control;
            Control.Invoke(new Action(() => panel.Uploaded(id)));
        }
        [ExcludeFromCodeCoverage]
        void UI_Failed(string id)
        {
            var panel = (IiwSecureSendPanel)Control;
            // The item is marked Failed only when the handle exists, and any exception from the
            // call is discarded, so the catch in OnTryAgain cannot throw again.
            if (Control.IsHandleCreated)
            {
                try
                {
                    Control.Invoke(new Action(() =>
                    {
                        panel.Failed(id);
                    }));
                }catch { }                
            }
        }
        [ExcludeFromCodeCoverage]
        void UI_Pending(string id)
        {
            var panel = (IiwSecureSendPanel)Control;
            Control.Invoke(new Action(() => panel.Pending(id)));
        }

        /// <summary>
        /// Moves the panel date to 23:59:59 local time on that day, converts it to UTC and returns
        /// milliseconds since the Unix epoch. For example, a date picked at 09:30 becomes 23:59:59
        /// that day, which at UTC+2 is 21:59:59 UTC.
        /// </summary>
        long GetExpirationDate()
        {
            var expireDate = ((IiwSecureSendPanel)Control).ExpirationDate;
            expireDate = expireDate.Date + new TimeSpan(23, 59, 59);
            var expiryUTC = expireDate.ToUniversalTime();
            DateTime epoc = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return Convert.ToInt64((expiryUTC - epoc).TotalMilliseconds);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
               Control.Dispose();
               tasks.RemoveAll();
            }
        }

        /// <summary>
        /// Picks the largest power of 1024 the size reaches and rounds to two decimals, using the
        /// current culture's separator. For example, 500 gives "500 Bytes", 1536 gives "1.5 KB" and
        /// 1048576 gives "1 MB".
        /// </summary>
        string FormatFileSize(long source)
        {
            double convert = System.Convert.ToDouble(source);
            if (convert >= Math.Pow(1024, 3))
                return $"{Math.Round(convert / Math.Pow(1024, 3), 2)} GB";
            else if (convert >= Math.Pow(1024, 2))
                return $"{Math.Round(convert / Math.Pow(1024, 2), 2)} MB";
            else if (convert >= 1024)
                return $"{Math.Round(convert / 1024, 2)} KB";
            else return $"{convert} Bytes";
        }
        /// <summary>
        /// Exchanges a fresh JWT for a REST token on the client. A failure is logged and gives
        /// null, and callers repeat their call either way.
        /// </summary>
        string RefreshToken(Share.Rest.IRestClient iRestClient)
        {
            try
            {
                return iRestClient?.GetAuthToken(getJWTToken());
            }
            catch (Exception e)
            {
                LOG.Error("failed to refresh Share token", e);
            }
            return null;
        }
        /// <summary>
        /// Treats as an authorization failure an ArgumentException for parameter xAuthToken, or a
        /// WebException whose HTTP response is 401.
        /// </summary>
        bool Unauthorized(Exception e)
        {
            if ((e as ArgumentException)?.ParamName == "xAuthToken")
            {
                return true;
            }
            else if(e is WebException webException)
            {
                if (webException.Response is HttpWebResponse response && response?.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
