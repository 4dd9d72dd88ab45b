using System;
using System.Windows;
using weldaVo.iwFilePicker;
using weldaVo.iwObjects;
using weldaVo.IWInterfaces;
using weldaVo.Work.Tools;
using WObject = weldaVo.Work.Tools.WPickerData.WObject;
using WObjects = weldaVo.Work.Tools.WPickerData.WObjects;

namespace PickerOpen
{
    /// <summary>
    /// Opens the file picker for Open the way a host command does: the picker window from its
    /// factory, the Open presenter on the preferred server, a modal dialog; then prints the
    /// chosen documents' profiles. The servers and the sign-in come from the client's settings
    /// (see the README). WPF: runs on Windows only.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main()
        {
            var application = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
            IWWeldaVoServer server = WServerMgr.Instance.PreferredServer;
            if (server == null)
            {
                Console.Error.WriteLine("No server is set up (Software\\weldaVo\\Work\\10.0\\Client\\Servers).");
                return 1;
            }

            server.AutoLogin(out int returnCode, out string errorMessage, true);
            if (!server.Connected)
            {
                Console.Error.WriteLine($"Sign-in to {server.Url} failed ({returnCode}): {errorMessage}");
                return 1;
            }

            IFiwFilePickerOpen picker = FilePickerOpenPresenter.CreateInstance(FilePickerWindow.CreateInstance(), server, WServerMgr.Instance.AllServers, IWEnumFormType.FormType_Open);
            if (picker.ShowDialog(IntPtr.Zero) != true)
            {
                Console.WriteLine("Cancelled.");
                return 0;
            }

            WObjects documents = picker.SelectedDocuments;
            Console.WriteLine($"{documents.Count} document(s) chosen ({picker.SelectedAction?.Description}):");
            foreach (WObject document in documents)
            {
                Console.WriteLine(document.Json);
            }

            application.Shutdown();
            return 0;
        }
    }
}
