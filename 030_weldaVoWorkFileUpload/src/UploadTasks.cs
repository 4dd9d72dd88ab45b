/*
 * Keeps the upload tasks as a list searched by TaskID. The add, find, cancel, remove and status
 * members all lock on that list. Remove and RemoveAll cancel tasks before dropping them, and
 * Status folds the individual states into one value.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace weldaVo.Work.FileUpload
{
    public class UploadTasks : IUploadTasks, IEnumerable<IUploadTask>
    {
        public int Count { get { return tasks.Count; } }
        public TaskStatus Status { get { return GetTaskStatus(); } }
        public IUploadTask Add<T>(string parentID, string file) where T : UploadTask, new()
        {
            lock (tasks)
            {
                var task = UploadTask.Create<T>(parentID, file);
                tasks.Add(task);
                return task;
            }
        }
        public void Remove(string taskID)
        {
            lock (tasks)
            {
                // Find returns the first task whose id matches, and that task is cancelled before
                // it leaves the list.
                var t = tasks.Find(x => x.TaskID == taskID);
                if (t != null)
                {
                    t.Cancel();
                }
                tasks.Remove(t);
            }
        }
        public void RemoveAll()
        {
            lock (tasks)
            {
                tasks.ForEach(x => x.Cancel());
                tasks.Clear();                
            }
        }
        public void Cancel(string taskID)
        {
            lock (tasks)
            {
                var task = tasks.Find(x => x.TaskID == taskID);
                if (task == null) return;
                task.Cancel();
            }
        }
        public void CancelAll()
        {
            lock (tasks)
            {
                tasks.ForEach(x => x.Cancel());
            }
        }
        public IUploadTask Find(string taskID)
        {
            lock (tasks)
            {
                return tasks.Find(x => x.TaskID == taskID);
            }
        }
        List<IUploadTask> tasks = new List<IUploadTask>();
        TaskStatus GetTaskStatus()
        {
            lock (tasks)
            {
                // An empty list also counts as completed, because All is true when there are no
                // items. For example, completed plus faulted gives Faulted, while completed plus
                // canceled gives Running, since Canceled is neither of the two.
                if (tasks.All(x => x.Status == TaskStatus.RanToCompletion))
                {
                    return TaskStatus.RanToCompletion;
                }
                if (tasks.Any(x => x.Status == TaskStatus.Faulted))
                {
                    return TaskStatus.Faulted;
                }
                return TaskStatus.Running;
            }
        }
        public IEnumerator<IUploadTask> GetEnumerator()
        {
            // Returns the list's own enumerator without taking the lock, so adding or removing
            // tasks during a foreach makes List throw InvalidOperationException.
            return tasks.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return tasks.GetEnumerator();
        }
    }	
}
