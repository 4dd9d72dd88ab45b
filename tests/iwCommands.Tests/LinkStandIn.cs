using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Com.weldaVo.iwSingleton;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using weldaVo.iwObjects;

namespace weldaVo.iwCommands.Tests
{
    /// <summary>
    /// The document-server stand-in for the link tests, started in this process on a free port
    /// with a library of its own (so that its local copies are apart from others'): the seed's
    /// workspace, folder and text document (!1.1), a Word document with two versions (!3), a filed
    /// e-mail (!4.1), notes to edit (!5.1) and a memo BOB has checked out (!6.1). The settings (HKCU) point the server manager and the sign-in at it; the files the
    /// commands start are recorded instead of being opened.
    /// </summary>
    public sealed class LinkStandIn : IDisposable
    {
        private readonly string _data = Path.Combine(Path.GetTempPath(), "workserver-" + Guid.NewGuid().ToString("N"));
        private readonly string[] _userSignIn;
        private readonly Func<ProcessStartInfo, IfVelveMexProcess> _start = VelveMexProcess.StartWithStartInfo;

        public LinkStandIn()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = $"http://127.0.0.1:{port}/";
            string root = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(root, "stubs", "WorkServer", "seed.json")))
            {
                root = Path.GetDirectoryName(root);
            }
            JObject seed = JObject.Parse(File.ReadAllText(Path.Combine(root, "stubs", "WorkServer", "seed.json")).Replace("DB1", Library));
            var documents = (JArray)seed["documents"];
            documents.Add(JObject.FromObject(new { id = Library + "!3.1", parent_id = Library + "!2", name = "Contract", extension = "docx", author = "ALICE", content = "Parties\nTerm one year" }));
            documents.Add(JObject.FromObject(new { id = Library + "!3.2", parent_id = Library + "!2", name = "Contract", extension = "docx", author = "ALICE", content = "Parties\nTerm two years" }));
            documents.Add(JObject.FromObject(new { id = Library + "!5.1", parent_id = Library + "!2", name = "Notes", extension = "txt", author = "ALICE", content = "first draft" }));
            documents.Add(JObject.FromObject(new { id = Library + "!6.1", parent_id = Library + "!2", name = "Memo", extension = "txt", author = "BOB", content = "held", is_checked_out = true, in_use_by = "BOB" }));
            documents.Add(JObject.FromObject(new
            {
                id = Library + "!4.1", parent_id = Library + "!2", wstype = "email", name = "Budget meeting", subject = "Budget meeting", extension = "msg",
                from = "bob@example.test", to = "alice@example.test; carol@example.test", cc = "dave@example.test", content = "{\"Subject\":\"Budget meeting\"}"
            }));
            string seedFile = Path.Combine(Path.GetTempPath(), "seed-" + Library + ".json");
            File.WriteAllText(seedFile, seed.ToString());
            var args = new[] { "--port", port.ToString(), "--data", _data, "--seed", seedFile };
            new Thread(() => WorkServer.Program.Main(args)) { IsBackground = true }.Start();

            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(WServerMgr.ServersKey + "\\" + ServerName))
            {
                key.SetValue("Url", Url);
            }
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(WAppToken.SignInKey))
            {
                _userSignIn = new[] { key?.GetValue("User") as string, key?.GetValue("Password") as string };
            }
            SignIn("ALICE", "alice-pw");
            WServerMgr.Instance.Clear();
            for (int i = 0; i < 100 && !Answers(); i++)
            {
                Thread.Sleep(100);
            }
            VelveMexProcess.StartWithStartInfo = info =>
            {
                lock (Started)
                {
                    Started.Add(info);
                }
                return null;
            };
        }

        /// <summary>The library of this stand-in, e.g. "L1A2B3C4D".</summary>
        public string Library { get; } = "L" + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant();

        /// <summary>The server's name in the settings.</summary>
        public string ServerName => "LinkTests" + Library;

        public string Url { get; }

        /// <summary>Host and port, as the server's links name it.</summary>
        public string Host => new Uri(Url).Authority;

        public IWWeldaVoServer Server => WServerMgr.Instance.GetServerByServerName(ServerName);

        /// <summary>What the commands started (files, links, programs), in order.</summary>
        public List<ProcessStartInfo> Started { get; } = new List<ProcessStartInfo>();

        /// <summary>The file names started since the last call.</summary>
        public List<string> TakeStarted()
        {
            lock (Started)
            {
                var names = Started.ConvertAll(s => s.FileName == "xdg-open" ? s.Arguments.Trim('"') : s.FileName);
                Started.Clear();
                return names;
            }
        }

        /// <summary>The document as the server has it now, by its id after the library, e.g. "!1.1".</summary>
        public IWDocument Document(string id)
        {
            Server.AutoLogin(out _, out _, true);
            return Server.RestAgency.DocumentAgent.GetDocument(new WObject(Library, Library + id, ServerName));
        }

        /// <summary>Context items selecting objects of this server by id, e.g. "!1.1" (the library is put before).</summary>
        public IWContextItems Select(params string[] ids)
        {
            var objects = new WObjects();
            foreach (string id in ids)
            {
                objects.AddItem(new WObject(Library, Library + id, ServerName));
            }
            var context = new WContextItems();
            context.Add("weldaVo.SelectedWObjects", objects);
            return context;
        }

        public void SignIn(string user, string password)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(WAppToken.SignInKey))
            {
                key.SetValue("User", user);
                key.SetValue("Password", password);
            }
        }

        private bool Answers()
        {
            try
            {
                WebRequest.Create(Url).GetResponse().Close();
                return true;
            }
            catch (WebException e)
            {
                return e.Response != null;
            }
        }

        public void Dispose()
        {
            VelveMexProcess.StartWithStartInfo = _start;
            Registry.CurrentUser.DeleteSubKeyTree(WServerMgr.ServersKey + "\\" + ServerName, false);
            Registry.CurrentUser.DeleteSubKeyTree(WAppToken.SignInKey, false);
            if (_userSignIn[0] != null)
            {
                SignIn(_userSignIn[0], _userSignIn[1]);
            }
            WServerMgr.Instance.Clear();
            foreach (string folder in Directory.GetDirectories(SysWorkFolder.DocumentRoot, "* " + Library + "*"))
            {
                DeleteTree(folder);
            }
            DeleteTree(_data);
            File.Delete(Path.Combine(Path.GetTempPath(), "seed-" + Library + ".json"));
        }

        /// <summary>Deletes a folder whose files may be read-only; a file still held open leaves it.</summary>
        public static void DeleteTree(string folder)
        {
            try
            {
                foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                {
                    File.SetAttributes(file, FileAttributes.Normal);
                }
                Directory.Delete(folder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
