using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace weldaVo.Work.FileUpload.Tests
{
    /// <summary>
    /// Runs test bodies on one thread with a WinForms message loop, as the mail client's add-in
    /// runs the uploader: its awaits and progress come back to that thread, and the panel's
    /// handle exists.
    /// </summary>
    public static class Ui
    {
        static readonly Control host;

        static Ui()
        {
            var ready = new ManualResetEventSlim();
            Control control = null;
            Exception failure = null;
            var thread = new Thread(() =>
            {
                try
                {
                    control = new Control();
                    IntPtr handle = control.Handle;
                }
                catch (Exception e)
                {
                    failure = e;
                }
                ready.Set();
                if (failure == null)
                {
                    Application.Run();
                }
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            if (!ready.Wait(TimeSpan.FromMinutes(1)) || failure != null)
            {
                throw new InvalidOperationException("the UI thread did not start (no display?)", failure);
            }
            host = control;
        }

        public static void Run(Func<Task> body)
        {
            var done = new TaskCompletionSource<bool>();
            host.BeginInvoke(new Action(async () =>
            {
                try { await body(); done.SetResult(true); }
                catch (Exception e) { done.SetException(e); }
            }));
            if (Task.WhenAny(done.Task, Task.Delay(TimeSpan.FromMinutes(2))).Result != done.Task)
            {
                throw new TimeoutException("the UI thread did not finish");
            }
            done.Task.GetAwaiter().GetResult();
        }

        /// <summary>An uploader whose panel has its window handle, signing in through the stand-in.</summary>
        public static IUploader Uploader(string parentId, Func<string> getJwt = null)
        {
            var uploader = FileUpload.Uploader.Create(ShareServer.ShareUrl, getJwt ?? ShareServer.SignIn);
            uploader.ParentID = parentId;
            IntPtr handle = uploader.Control.Handle;
            return uploader;
        }
    }
}
