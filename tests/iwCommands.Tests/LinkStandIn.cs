using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json.Linq;
using weldaVo.IWInterfaces;
using weldaVo.TestSupport;
using weldaVo.Utilities;
using weldaVo.iwObjects;

namespace weldaVo.iwCommands.Tests
{
    /// <summary>
    /// The document-server stand-in (tests/Shared) for the link tests, with a library of its own
    /// (so that its local copies are apart from others'): the seed's workspace, folder and text
    /// document (!1.1), a Word document with two versions (!3), a filed e-mail (!4.1), notes to
    /// edit (!5.1) and a memo BOB has checked out (!6.1). The files the commands start are
    /// recorded instead of being opened.
    /// </summary>
    public sealed class LinkStandIn : WorkServerStandIn
    {
        private readonly Func<ProcessStartInfo, IfVelveMexProcess> _start = VelveMexProcess.StartWithStartInfo;

        public LinkStandIn() : this("L" + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant())
        {
        }

        private LinkStandIn(string library) : base("LinkTests" + library, LibrarySeed(library))
        {
            Library = library;
            VelveMexProcess.StartWithStartInfo = info =>
            {
                lock (Started)
                {
                    Started.Add(info);
                }
                return null;
            };
        }

        private static JObject LibrarySeed(string library)
        {
            JObject seed = JObject.Parse(File.ReadAllText(SeedFile).Replace("DB1", library));
            var documents = (JArray)seed["documents"];
            documents.Add(JObject.FromObject(new { id = library + "!3.1", parent_id = library + "!2", name = "Contract", extension = "docx", author = "ALICE", content = "Parties\nTerm one year" }));
            documents.Add(JObject.FromObject(new { id = library + "!3.2", parent_id = library + "!2", name = "Contract", extension = "docx", author = "ALICE", content = "Parties\nTerm two years" }));
            documents.Add(JObject.FromObject(new { id = library + "!5.1", parent_id = library + "!2", name = "Notes", extension = "txt", author = "ALICE", content = "first draft" }));
            documents.Add(JObject.FromObject(new { id = library + "!6.1", parent_id = library + "!2", name = "Memo", extension = "txt", author = "BOB", content = "held", is_checked_out = true, in_use_by = "BOB" }));
            documents.Add(JObject.FromObject(new
            {
                id = library + "!4.1", parent_id = library + "!2", wstype = "email", name = "Budget meeting", subject = "Budget meeting", extension = "msg",
                from = "bob@example.test", to = "alice@example.test; carol@example.test", cc = "dave@example.test", content = "{\"Subject\":\"Budget meeting\"}"
            }));
            return seed;
        }

        /// <summary>The library of this stand-in, e.g. "L1A2B3C4D".</summary>
        public string Library { get; }

        /// <summary>Host and port, as the server's links name it.</summary>
        public string Host => new Uri(Url).Authority;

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

        public override void Dispose()
        {
            VelveMexProcess.StartWithStartInfo = _start;
            base.Dispose();
            foreach (string folder in Directory.GetDirectories(SysWorkFolder.DocumentRoot, "* " + Library + "*"))
            {
                DeleteTree(folder);
            }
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
