using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Com.weldaVo.iwCommandUtilities;
using Newtonsoft.Json;
using WeldaVo.Server.Rest.Service;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using weldaVo.iwObjects;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// The base of the commands run on the documents a link or caller selected (context item
    /// "weldaVo.SelectedWObjects"): each is fetched from its server (signed in first; the latest
    /// version when "weldaVo.AlwaysLatestVersion" is set), then the command does its work on
    /// them. Execute returns 0 when the work is done, else -1 with ExecuteFailed raised; a result
    /// for the caller goes to "weldaVo.ExtendedData" as JSON.
    /// </summary>
    public abstract class WDocumentCommand : WBaseCommand
    {
        private readonly Dictionary<IWDocument, IWWeldaVoServer> _servers = new Dictionary<IWDocument, IWWeldaVoServer>();

        protected override int ExecuteCommand()
        {
            try
            {
                var selected = ContextItems?.ObjectByName("weldaVo.SelectedWObjects") as IWObjects;
                if (selected == null || selected.Count == 0)
                {
                    throw new InvalidOperationException("no document selected");
                }
                var documents = new List<IWDocument>();
                foreach (IWObject target in selected)
                {
                    documents.Add(Fetch(target));
                }
                Run(documents);
                CommandExecuteStatus = IWCommandExecuteStatus.Completed;
                return (int)EIWCmdErrorCodes.iwCmdErrOK;
            }
            catch (Exception ex)
            {
                Log.Error($"{GetType().Name} failed", ex);
                OnExecuteFailed(ex);
                return (int)EIWCmdErrorCodes.iwCmdErrFailed;
            }
        }

        /// <summary>The work on the documents; by default each one in turn.</summary>
        protected virtual void Run(IList<IWDocument> documents)
        {
            foreach (IWDocument document in documents)
            {
                Run(document);
            }
        }

        protected virtual void Run(IWDocument document)
        {
        }

        protected bool AlwaysLatestVersion => ContextItems?.ObjectByName("weldaVo.AlwaysLatestVersion") as bool? ?? false;

        /// <summary>The server of the object (by its server name, else the selected one), signed in.</summary>
        protected IWWeldaVoServer GetServer(IWObject target)
        {
            string name = !string.IsNullOrEmpty(target.ServerName) ? target.ServerName : ContextItems?.ObjectByName("weldaVo.Selected.ServerName") as string;
            IWWeldaVoServer server = string.IsNullOrEmpty(name) ? WServerMgr.Instance.PreferredServer : WServerMgr.Instance.GetServerByServerName(name);
            if (server == null)
            {
                throw new InvalidOperationException($"unknown server '{name}'");
            }
            if (!server.Connected)
            {
                server.AutoLogin(out int returnCode, out string errorMessage, !IsUIVisible);
                if (returnCode != 0)
                {
                    throw new UnauthorizedAccessException($"sign-in to {server.Display_name} failed: {errorMessage}");
                }
            }
            return server;
        }

        /// <summary>The document's profile from its server; the latest version when asked for.</summary>
        protected IWDocument Fetch(IWObject target)
        {
            IWWeldaVoServer server = GetServer(target);
            string database = string.IsNullOrEmpty(target.Database) ? WIDManager.DatabaseOf(target.ID) : target.Database;
            string id = target.ID;
            if (AlwaysLatestVersion)
            {
                WDocProfileManager.GetDBNumVerFromID(id, out long number, out _);
                id = $"{database}!{number}";
            }
            IWDocument document = server.RestAgency.DocumentAgent.GetDocument(new WObject(database, id, target.ServerName));
            if (document == null)
            {
                throw new FileNotFoundException($"document {id} not found on {server.Display_name}");
            }
            _servers[document] = server;
            return document;
        }

        /// <summary>The server the document was fetched from.</summary>
        protected IWWeldaVoServer Server(IWDocument document)
        {
            return _servers.TryGetValue(document, out IWWeldaVoServer server) ? server : document.Server;
        }

        protected iClientV2 Client(IWDocument document)
        {
            return Server(document)?.RestService as iClientV2 ?? throw new InvalidOperationException($"no REST client for {document.ID}");
        }

        /// <summary>Whether the signed-in user has the document checked out.</summary>
        protected bool IsCheckedOutByMe(IWDocument document)
        {
            return document.IsCheckedOut && string.Equals(document.in_use_by, Server(document).LoginUserID, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Downloads the document to its local copy (with the copy's profile record) and returns the path.</summary>
        protected string Download(IWDocument document)
        {
            return Download(document, WDocumentManager.GetDocumentFullPath(document, Options), true);
        }

        protected string Download(IWDocument document, string path, bool localCopy)
        {
            FileUtil.EnsureDirectoryExists(path, true);
            if (File.Exists(path))
            {
                File.SetAttributes(path, FileAttributes.Normal);
            }
            if (Client(document).GetDocumentFile(document, path, localCopy) != 0 || !File.Exists(path))
            {
                throw new IOException($"download of {document.ID} to {path} failed");
            }
            if (localCopy)
            {
                document.Hash = null;
                WDocProfileManager.WriteDocumentProfile(document, path);
            }
            Log.Info($"downloaded {document.ID} to {path}");
            return path;
        }

        /// <summary>Downloads the local copy and marks it read-only.</summary>
        protected string DownloadReadOnly(IWDocument document)
        {
            string path = Download(document);
            File.SetAttributes(path, File.GetAttributes(path) | FileAttributes.ReadOnly);
            return path;
        }

        /// <summary>Checks the document out to its local copy on this machine and records that in the copy's profile.</summary>
        protected void CheckOut(IWDocument document, string path)
        {
            IWCheckoutInfo checkout = new WCheckoutInfo { checkout_path = path, checkout_location = Environment.MachineName };
            string json = null;
            if (Client(document).LockDocument(document, ref checkout, ref json) != 0 || checkout == null)
            {
                throw new InvalidOperationException($"check-out of {document.ID} failed: {json}");
            }
            document.IsCheckedOut = true;
            document.in_use_by = Server(document).LoginUserID;
            document.checkout_path = path;
            document.checkout_location = checkout.checkout_location;
            WDocProfileManager.WriteDocumentProfile(document, path);
        }

        /// <summary>
        /// Starts the file with the program the system has for it (or for the verb, e.g. "print"),
        /// as the shell does (<see cref="VelveMexProcess.StartThroughShell"/>).
        /// </summary>
        protected static IfVelveMexProcess StartFile(string path, string verb = null)
        {
            var startInfo = new ProcessStartInfo(path) { UseShellExecute = true };
            if (!string.IsNullOrEmpty(verb))
            {
                startInfo.Verb = verb;
            }
            return VelveMexProcess.StartThroughShell(startInfo);
        }

        protected void SetExtendedData(object data)
        {
            ContextItems.Add("weldaVo.ExtendedData", JsonConvert.SerializeObject(data));
        }

        /// <summary>A name for a copy of the document: "&lt;name&gt;.&lt;extension&gt;", without characters file systems refuse.</summary>
        protected static string CopyName(IWDocument document)
        {
            string name = string.IsNullOrWhiteSpace(document.Description) ? "Document" : document.Description;
            name = new string(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) || "\\/:*?\"<>|".IndexOf(c) >= 0 ? '_' : c).ToArray()).Trim();
            string extension = document.DocExtension?.TrimStart('.');
            return string.IsNullOrEmpty(extension) ? name : name + "." + extension;
        }
    }
}
