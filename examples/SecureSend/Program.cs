using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using dalveMex;
using weldaVo.Work.FileUpload;

namespace SecureSend
{
    /// <summary>
    /// Plays the mail client's add-in for the secure-send uploader (030): shows the uploader's
    /// panel in a window, adds the files named on the command line, creates the secure message for
    /// the recipient and prints its link. The share service and its session are those of the
    /// preferred server, signed in first (README: the stand-in server).
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: SecureSend.exe recipient file [file ...]");
                return 2;
            }
            string[] files = args.Skip(1).Select(Path.GetFullPath).ToArray();
            if (!ConnectionMgr.SnapConnectToServer(ConnectionMgr.CurrentServer, true) || ServerSettings.ShareBaseUrl == null)
            {
                Console.Error.WriteLine("no share service: sign-in to the preferred server failed or it names none (README: the Servers and SignIn settings)");
                return 1;
            }
            string link = null;
            using (IUploader uploader = Uploader.Create(ServerSettings.ShareBaseUrl, () => ServerSettings.ShareSession))
            using (var form = new Form { Text = "Secure send", Width = 520, Height = 360 })
            {
                uploader.ParentID = "null";
                uploader.Control.Dock = DockStyle.Fill;
                form.Controls.Add(uploader.Control);
                form.Shown += async (s, e) =>
                {
                    try
                    {
                        await uploader.AddAttachments(files);
                        foreach (string file in files)
                        {
                            IUploadTask task = uploader.Tasks.Find(file);
                            Console.WriteLine($"{file}: {task.Status} {task.Result?.name} {task.Result?.size}");
                        }
                        link = uploader.CreateSecureMessage(uploader.ParentID, "Files: " + string.Join(", ", files.Select(Path.GetFileName)), args[0], null, null, "Sent securely.");
                        Console.WriteLine($"secure message {uploader.ParentID} to {args[0]}: {link ?? "not created"}");
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine("secure send failed: " + ex.Message);
                    }
                    form.Close();
                };
                Application.Run(form);
            }
            return link == null ? 1 : 0;
        }
    }
}
