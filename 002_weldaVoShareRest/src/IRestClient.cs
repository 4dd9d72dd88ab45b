/*
 * Declares the operations of a REST client for the share service, such as getting tokens,
 * uploading, downloading, publishing and deleting documents, and composing emails with
 * attachments. The synchronous members return strings or a caller-chosen type, while the
 * Task-based members return Document or Attachment results and accept progress reporters and
 * cancellation tokens.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace weldaVo.Share.Rest
{
    public interface IRestClient
    {
        string GetSSOToken(string url, string user, string password);

        string GetAuthToken(string smalToken);

        string GetMaxShareExpiryTime(string smalToken);

        void DownloadDocument(string documentID, string path, IProgress<FileDownloadEventArgs> progress);

        void DeleteDocument(string documentID);

        void AddDocumentWatermark(string documentID);

        /// <summary>
        /// T is unconstrained, so the caller chooses the type the upload result is returned as.
        /// </summary>
        T UploadFile<T>(string folderID, string file, IProgress<FileUploadEventArgs> progress);

        string PublishDocument(string documentID, string password, long expirationTime, int downloadCount);

        void UnpubishDocument(string documentID);

        string CreateEmail(string emailID, string subject, string to, string cc, string bcc, string body, long expirationTime, bool resharing, bool watermark);

        IDictionary<string, string> GetPreferencies(string smalToken);

        Task<string> GetAuthTokenAsync(string smalToken);

        /// <summary>
        /// Unlike UploadFile, the result type is fixed to Document and the call can be cancelled.
        /// </summary>
        Task<Document> UploadFileAsync(string folderID, string file, IProgress<FileUploadEventArgs> progress, CancellationToken token);

        Task<Attachment> UploadAttachmentAsync(string emailID, string file, IProgress<FileUploadEventArgs> progress, CancellationToken token);

        /// <summary>
        /// Takes the same email fields as CreateEmail, plus progress reporting and cancellation.
        /// </summary>
        Task<string> CreateEmailAsync(string emailID, string subject, string to, string cc, string bcc, string body, long expirationTime, bool resharing, bool watermark, IProgress<FileUploadEventArgs> progress, CancellationToken token);

        Task<string> CreateDraftEmailAsync();

        Task DeleteAttachmentAsync(string emailId, string attachmentId);
        
        Task DownloadAtatchmentAsync(string emailId, string attachmentId, string path, IProgress<FileDownloadEventArgs> progress, CancellationToken token);

        Task<bool> WaterMarkEnabledAsync();
    }
}
