/*
 * Contracts for one file upload, which can be started against a REST client, report progress and
 * be cancelled, and for a collection that creates, finds, cancels and removes such uploads by task
 * id and reports one combined status.
 */
using System;
using System.Threading.Tasks;

namespace weldaVo.Work.FileUpload
{
    public interface IUploadTask
    {
        string ParentID { get; set; }
        string File { get; }
        string TaskID { get; }
        TaskStatus Status { get; }
        Share.Rest.Document Result { get; set; }
        Task<Share.Rest.Document> StartAsync(Share.Rest.IRestClient restClient, IProgress<Share.Rest.FileUploadEventArgs> progress);
        void Cancel();
    }

    public interface IUploadTasks
    {
        TaskStatus Status { get; }
        int Count { get; }
        IUploadTask Add<T>(string parentID, string file) where T : UploadTask, new();
        IUploadTask Find(string taskID);
        void Remove(string taskID);
        void RemoveAll();
        void Cancel(string taskID);
        void CancelAll();
    }
}
