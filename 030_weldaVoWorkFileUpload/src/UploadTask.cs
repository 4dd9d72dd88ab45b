/*
 * Runs one file upload through the REST client and records its outcome. Create uses the file path
 * as both File and TaskID. StartAsync awaits the client's upload under a fresh cancellation
 * source, and Cancel triggers that source while one exists. Status reads the live Task while one
 * is held and otherwise falls back to the stored status, which starts as Created.
 * UploadAttachmentTask repeats the same flow with the attachment upload call and keeps its own
 * Task field.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace weldaVo.Work.FileUpload
{
    public class UploadTask : IUploadTask
    {
        Task<Share.Rest.Document> task;
        protected CancellationTokenSource cancelTokenSrc;
        protected TaskStatus status;

        public UploadTask()
        {
        }
        public string File { get; private set; }
        public string TaskID { get; private set; }
        /// <summary>
        /// Before StartAsync the status field holds default(TaskStatus), which is Created. After a
        /// cancelled upload, task is reset to null, so Canceled is reported.
        /// </summary>
        public virtual TaskStatus Status { get { return task != null ? task.Status : status; } }
        public string ParentID { get; set; }
        public Share.Rest.Document Result { get;  set; }
        public void Cancel()
        {
            cancelTokenSrc?.Cancel();
            // While an upload Task is held, Status still reports that Task's own state, so this
            // value only shows when no Task is held.
            status = TaskStatus.Canceled;            
        }
        public static IUploadTask Create<T>(string parentID, string file) where T: UploadTask,new()
        {
            if (string.IsNullOrWhiteSpace(parentID))
            {
                throw new ArgumentException("parentID cannot be null or empty", "ParentID");
            }
            if (string.IsNullOrWhiteSpace(file))
            {
                throw new ArgumentException("file cannot be null or empty", "file");
            }
            var task = new T();
            // The file path doubles as the id, so adding the same path twice gives two tasks, and
            // lookups by id return the first one.
            task.TaskID = file;
            task.ParentID = parentID;
            task.File = file;
            return task;
        }
        public virtual async Task<Share.Rest.Document> StartAsync(Share.Rest.IRestClient restClient, IProgress<Share.Rest.FileUploadEventArgs> progress)
        {
            if (restClient == null) { throw new ArgumentNullException(nameof(restClient)); }
            try
            {
                using (cancelTokenSrc = new CancellationTokenSource())
                {
                    task = restClient.UploadFileAsync(ParentID, File, progress, cancelTokenSrc.Token);
                    Result = await task;
                }
            }
            catch (WebException e) when (e.Status == WebExceptionStatus.RequestCanceled && cancelTokenSrc.Token.IsCancellationRequested)
            {
                // Only a request cancelled through this task's own token is absorbed here, and
                // StartAsync then returns whatever Result already held. Every other exception
                // reaches the caller.
                task = null;
                status = TaskStatus.Canceled;
            }
            finally
            {
                // With the source cleared, a later Cancel skips the token and only sets status.
                cancelTokenSrc = null;
            }
            return Result;
        }

    }
    

    public class UploadAttachmentTask : UploadTask
    {
        /// <summary>
        /// This field is separate from the private base field, so base.Status sees a null task
        /// there and returns the stored status.
        /// </summary>
        Task<Share.Rest.Attachment> task;
        public override TaskStatus Status { get { return task != null ? task.Status : base.Status; } }
        public override async Task<Share.Rest.Document> StartAsync(Share.Rest.IRestClient restClient, IProgress<Share.Rest.FileUploadEventArgs> progress)
        {
            if (restClient == null) { throw new ArgumentNullException(nameof(restClient)); }
            try
            {
                using (cancelTokenSrc = new CancellationTokenSource())
                {
                    task = restClient.UploadAttachmentAsync(ParentID, File, progress, cancelTokenSrc.Token);
                    Result = await task;
                    System.Diagnostics.Trace.WriteLine("ParentID = " + Result.ParentID);
                }
            }
            catch (WebException e) when (e.Status == WebExceptionStatus.RequestCanceled && cancelTokenSrc.Token.IsCancellationRequested)
            {
                task = null;
                status = TaskStatus.Canceled;
            }
            finally
            {
                cancelTokenSrc = null;
            }
            return Result;
        }
    }
}
