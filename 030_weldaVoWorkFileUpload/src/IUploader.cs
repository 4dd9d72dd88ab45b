/*
 * Contract for the component that owns the uploads under one parent id. It exposes a Windows Forms
 * control that shows them, raises TasksUpdated as they change, and builds a secure message or an
 * HTML page from the uploaded results.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;
using weldaVo.Share.Rest;

namespace weldaVo.Work.FileUpload
{
	public interface IUploader : IDisposable
	{
        event EventHandler<FileUploadEventArgs> TasksUpdated;
        string ParentID { get; set; }
		IUploadTasks Tasks { get; }
        TaskStatus Status { get; }
        Task AddAttachments(ICollection<string> files);
        Task<int> RemoveAttachment(string id);
        Task AddFiles(ICollection<string> files);
		Task<Share.Rest.Document> Retry(string id);
        UserControl Control { get; }
        string CreateSecureMessage(string emailId, string subject, string to, string cc, string bcc, string body);
        string CreateHtmlFile(string sender, string emailTemplate, string linkTemplate, string directory);
    }
}
