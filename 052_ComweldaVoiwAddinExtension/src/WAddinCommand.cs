using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Com.weldaVo.iwAddinObjects;
using Com.weldaVo.IWAddinInterfaces;
using Com.weldaVo.iwCommandUtilities;
using Newtonsoft.Json.Linq;
using WeldaVo.Server.Rest.Service;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using weldaVo.Work.Tools;

namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>
    /// The base of the add-in's commands: the server they work against (signed in when needed),
    /// the documents they work on (given by the caller in the context items, else chosen in the
    /// picker) and the local copies of those documents (downloaded, checked out, with their
    /// profile records). Execute returns 0 when done, 1 when the user cancelled.
    /// </summary>
    public abstract class WAddinCommand : WAddinBaseCommand
    {
        /// <summary>How long (s) a just-fetched document's request context keeps the add-in from fetching its profile again.</summary>
        private const int RequestContextSeconds = 30;

        protected WAddinCommand()
        {
            Name = GetType().FullName;
        }

        /// <summary>The server the command works against: the one chosen in the context, else the preferred one.</summary>
        protected IWWeldaVoServer Server =>
            ContextItems?.ObjectByName("weldaVo.Selected.Server") as IWWeldaVoServer ?? WServerMgr.Instance.PreferredServer;

        /// <summary>
        /// The object's server (by its server name), else the preferred one. A name that is only
        /// the server's address (host, port dropped, as objects read from the server carry it) can
        /// name several servers: the preferred server is taken first when it answers to it.
        /// </summary>
        protected static IWWeldaVoServer ServerOf(IWObject wObject)
        {
            IWWeldaVoServer preferred = WServerMgr.Instance.PreferredServer;
            string name = wObject?.ServerName;
            if (string.IsNullOrEmpty(name))
            {
                return preferred;
            }
            if (preferred != null && (string.Equals(preferred.Display_name, name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(UrlUtil.GetRelativeUrl(preferred.Url, true), name, StringComparison.OrdinalIgnoreCase)))
            {
                return preferred;
            }
            return wObject.Server ?? preferred;
        }

        /// <summary>Signs in to the server when it has no session, unless the user works offline; false when there is no server or no session.</summary>
        protected bool Connect(IWWeldaVoServer server)
        {
            if (server == null)
            {
                return false;
            }
            if (!server.Connected && !WAddinWorkOffline.IsWorkingOffline)
            {
                server.AutoLogin(out int returnCode, out string errorMessage, true);
                if (returnCode != 0)
                {
                    Log.Warn($"sign-in to {server.Display_name} failed: {errorMessage}");
                }
            }
            return server.Connected;
        }

        protected static iClientV2 Client(IWWeldaVoServer server) =>
            server?.RestService as iClientV2 ?? throw new InvalidOperationException("no REST client");

        /// <summary>
        /// The documents the caller gave ("weldaVo.Open.SelectedDocuments", or "weldaVo.SelectedWObject":
        /// a document, its id or its local copy); without them the open picker when the command may
        /// show dialogs. Null when the user cancelled the picker, empty when nothing was given.
        /// </summary>
        protected List<IWDocument> SelectDocuments()
        {
            var documents = new List<IWDocument>();
            if (ContextItems?.ObjectByName("weldaVo.Open.SelectedDocuments") is IWObjects selected)
            {
                documents.AddRange(selected.Cast<IWObject>().Select(ToDocument).Where(d => d != null));
            }
            else if (ContextItems?.ObjectByName("weldaVo.SelectedWObject") is object one && ToDocument(one) is IWDocument document)
            {
                documents.Add(document);
            }
            else if (IsUIVisible)
            {
                IWWeldaVoServer server = Server;
                Connect(server);
                IFiwFilePickerOpen picker = WFilePickers.CreateOpen(server);
                if (picker.ShowDialog(ContextItems?.ObjectByName("ActiveWindowHWnd") as IntPtr? ?? IntPtr.Zero) != true)
                {
                    return null;
                }
                foreach (IWDocument chosen in picker.SelectedDocuments.Select(o => WDocProfileManager.CreateEnhancedDocumentObjectFromJSON(o.Json, server?.Url, null, null)).Where(d => d != null))
                {
                    // The server the picker browsed, by its name: the address alone (host without
                    // port) can name several servers.
                    chosen.ServerName = server?.Display_name ?? chosen.ServerName;
                    documents.Add(chosen);
                }
            }
            return documents;
        }

        /// <summary>A document from a document, a document id ("DB!12.3") or the path of a local copy; null for anything else.</summary>
        protected IWDocument ToDocument(object selected)
        {
            switch (selected)
            {
                case IWDocument document:
                    return document;
                case string path when File.Exists(path):
                    return WDocProfileManager.GetWDocumentFromPath(path);
                case string id when WDocument.IsWellFormedIdString(id, WDocument.WDocumentIdKind.WDocumentIdKindDocument):
                    return WDocumentManager.GetPartialDocumentInfoFromID(id);
                default:
                    return null;
            }
        }

        /// <summary>The document's profile as its server has it now; the document itself when the server does not answer.</summary>
        protected IWDocument Refresh(IWDocument document)
        {
            IWWeldaVoServer server = ServerOf(document);
            if (!Connect(server))
            {
                return document;
            }
            IWDocument current = server.RestAgency.DocumentAgent.GetDocument(document);
            if (current == null)
            {
                return document;
            }
            current.ServerName = server.Display_name;
            return current;
        }

        /// <summary>
        /// Brings the document into the local-copy store and returns its file: the local copy is
        /// downloaded unless it holds changes of this user, checked out for editing (read-only when
        /// someone else has it), and given its profile record with a request context, so that the
        /// add-in does not fetch the profile again when the host opens the file.
        /// </summary>
        protected IWAddinFile Fetch(IWDocument document, bool readOnly)
        {
            IWWeldaVoServer server = ServerOf(document);
            if (!Connect(server))
            {
                throw new InvalidOperationException($"{server?.Display_name} is not connected");
            }
            IWDocument current = Refresh(document);
            string path = WDocumentManager.GetDocumentFullPath(current, Options);
            bool mine = current.IsCheckedOut && string.Equals(current.in_use_by, server.LoginUserID, StringComparison.OrdinalIgnoreCase);
            if (!(mine && WDocumentManager.IsWorkSiteFileModified(path, Options)))
            {
                if (Client(server).GetDocumentFile(current, path) != 0 || !File.Exists(path))
                {
                    throw new IOException($"download of {current.ID} failed");
                }
                current.Hash = null;
            }

            readOnly = readOnly || current.IsCheckedOut && !mine;
            if (!readOnly && !mine)
            {
                IWCheckoutInfo checkout = new WCheckoutInfo { checkout_path = path, checkout_location = Environment.MachineName };
                string json = null;
                if (Client(server).LockDocument(current, ref checkout, ref json) == 0)
                {
                    current.IsCheckedOut = true;
                    current.in_use_by = server.LoginUserID;
                    current.checkout_path = path;
                }
                else
                {
                    readOnly = true;
                }
            }

            current.FilePath = path;
            WDocProfileManager.WriteDocumentProfile(current, path);
            WDocProfileManager.WriteRequestProfileCtx(current, DateTime.Now.AddSeconds(RequestContextSeconds), true);
            File.SetAttributes(path, readOnly ? File.GetAttributes(path) | FileAttributes.ReadOnly : File.GetAttributes(path) & ~FileAttributes.ReadOnly);
            return new WAddinFile { FullName = path, WDocument = current, ReadOnly = readOnly, FileType = EnumFileType.Online };
        }

        /// <summary>
        /// Checks the changed local copy in as the document's next version (the check-out ends)
        /// and moves the copy to that version's name, with its record; null when the server
        /// refused it.
        /// </summary>
        protected IWDocument CheckInNewVersion(IWWeldaVoServer server, IWDocument document, string path)
        {
            IWDocument version = server.RestAgency.DocumentAgent.CreateNewVersion(document, path, null, false);
            if (version == null)
            {
                return null;
            }
            version.ServerName = server.Display_name;
            string versionPath = WDocumentManager.GetDocumentFullPath(version, Options, true);
            File.SetAttributes(path, FileAttributes.Normal);
            File.Copy(path, versionPath, true);
            FileUtil.DeleteFile(path);
            WDocProfileManager.RemoveDocumentProfile(path);
            version.FilePath = versionPath;
            version.Hash = null;
            WDocProfileManager.WriteDocumentProfile(version, versionPath);
            Log.Info($"checked in {path} as {version.ID}");
            return version;
        }
    }
}
