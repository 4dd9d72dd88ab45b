using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace weldaVo.Work.FileUpload
{
    public partial class Uploader
    {
        /// <summary>
        /// Uploads the files as attachments of the draft email ParentID, one at a time. While no
        /// draft exists yet (ParentID "null") the first upload makes it and the others take its
        /// id; when that upload fails, the next one asks for a new draft (see Retry). A failed or
        /// removed file does not stop the others.
        /// </summary>
        public async Task AddAttachments(ICollection<string> files)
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
                startedTasks.Add(tasks.Add<UploadAttachmentTask>(ParentID, file));
            }
            lock (parentIdLock)
            {
                if (createDraftEmail == null)
                {
                    createDraftEmail = new TaskCompletionSource<string>();
                    if (ParentID != "null")
                    {
                        createDraftEmail.SetResult(ParentID);
                    }
                }
            }
            foreach (var task in startedTasks)
            {
                if (task.Status == TaskStatus.Canceled)
                {
                    continue;
                }
                try
                {
                    var document = await Retry(task.TaskID);
                    if (document != null)
                    {
                        ParentID = document.ParentID;
                        createDraftEmail.TrySetResult(document.ParentID);
                    }
                }
                catch (Exception e)
                {
                    createDraftEmail.TrySetException(e);
                    UI_Failed(task.TaskID);
                    LOG.Error($"failed to upload \"{task.File}\"", e);
                }
            }
        }
    }
}
