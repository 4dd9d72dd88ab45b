using System;
using System.IO;
using System.Linq;
using Com.weldaVo.iwAddinObjects;
using Com.weldaVo.IWAddinInterfaces;
using Com.weldaVo.iwCommandUtilities;
using Newtonsoft.Json.Linq;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using weldaVo.Work.Tools;

namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>
    /// Save to the server, in the two runs the add-in makes (FileSaveManager). The first run
    /// decides what the file becomes: a new version of its document, or a new document whose
    /// profile and folder come from the caller ("DestinationObject") or the save picker; the
    /// profile, with the local path the add-in saves the file to, goes to the context item
    /// "weldaVo.Save.VirtualDocument" and VirtualDocument. The second run (VirtualDocument set)
    /// uploads the saved file with its profile and returns the server's document in ReturnWDocument.
    /// </summary>
    public class WAddinSaveFileMgr : WAddinCommand, IWAddinSaveDocument, IWAddinBackstageViewAction
    {
        internal const string VirtualDocumentItem = "weldaVo.Save.VirtualDocument";

        public WAddinSaveFileMgr()
        {
            FileSaveDisposition = DefaultDisposition;
        }

        /// <summary>The disposition the command starts each save with.</summary>
        protected virtual IWEnumSaveDisposition DefaultDisposition => IWEnumSaveDisposition.IW_SAVE_DISP_NONE;

        public IWAddinFile ActiveFile { get; set; }

        public IWEnumSaveDisposition FileSaveDisposition { get; set; }

        public IWEnumFileLockOption FileLockOption { get; set; }

        public IWDocument VirtualDocument { get; set; }

        public IWAddinFile ReturnWDocument { get; protected set; }

        /// <summary>A save needs a server to save to.</summary>
        public bool IsSaveAllowed => WServerMgr.Instance.PreferredServer != null;

        public string[] NativeSaveAsTypes { get; set; }

        public string[] NativeSaveAsTypeExtensions { get; set; }

        public int NativeSaveAsTypeIndex { get; set; }

        public string NativeFileType { get; set; }

        public bool EnableSaveAsTypeSelection { get; set; }

        public bool UseFileNameAsDescription { get; set; }

        /// <summary>The backstage item chosen (a folder or matter to save into), when the save comes from the backstage.</summary>
        public WAddinBackstageViewActionParams ActionParams { get; set; }

        /// <summary>The extension the saved file gets (e.g. ".pdf"); the active file's when null.</summary>
        protected virtual string TargetExtension => null;

        protected override int ExecuteCommand()
        {
            return VirtualDocument != null ? Upload(VirtualDocument) : Prepare();
        }

        private bool AsNewVersion =>
            FileSaveDisposition == IWEnumSaveDisposition.iwSaveAsNewVersion || FileSaveDisposition == IWEnumSaveDisposition.iwSaveAsNewVersionWithCheckin ||
            ActiveFile?.WDocument != null && !ActiveFile.WDocument.IsVirtual && (FileSaveDisposition == IWEnumSaveDisposition.IW_SAVE_DISP_INVOKING_APP || FileSaveDisposition == IWEnumSaveDisposition.IW_SAVE_DISP_NONE);

        /// <summary>The first run: the profile and local path of what the file becomes.</summary>
        private int Prepare()
        {
            ReturnWDocument = null;
            IWDocument source = ActiveFile?.WDocument;
            IWDocument target;
            if (AsNewVersion && source != null)
            {
                target = NewVersionOf(Refresh(source));
            }
            else
            {
                target = NewDocument();
                if (target == null)
                {
                    return 1;
                }
            }

            target.IsVirtual = true;
            target.FilePath = WDocumentManager.GetDocumentFullPath(target, Options, true);
            VirtualDocument = target;
            ContextItems.Add(VirtualDocumentItem, target);
            return 0;
        }

        private string Extension => (TargetExtension ?? ActiveFile?.Extension ?? string.Empty).TrimStart('.');

        /// <summary>The next version of the document, under the number the server will give it.</summary>
        private IWDocument NewVersionOf(IWDocument source)
        {
            IWWeldaVoServer server = ServerOf(source);
            IWDocument latest = server.RestAgency.DocumentAgent.GetDocumentVersions(source, 1)?.FirstOrDefault() ?? source;
            IWDocument target = source.Clone();
            target.ServerName = server.Display_name;
            target.VersionNumber = latest.VersionNumber + 1;
            target.VirtualID = $"{source.Database}!{source.DocNum}.{target.VersionNumber}";
            target.ID = target.VirtualID;
            target.DocExtension = Extension;
            target.Hash = null;
            return target;
        }

        /// <summary>A new document: its profile and folder from the caller, else from the save picker; null when cancelled.</summary>
        private IWDocument NewDocument()
        {
            IWWeldaVoServer server = Server;
            if (!Connect(server))
            {
                throw new InvalidOperationException($"{server?.Display_name} is not connected");
            }

            IWDocument target = null;
            string folderID = null;
            object destination = ContextItems.ObjectByName("DestinationObject") ?? (ActionParams.WObject is IWDocument ? null : ActionParams.WObject);
            if (destination is IWObject folder)
            {
                folderID = folder.ID;
            }
            else if (destination is string id && !string.IsNullOrEmpty(id))
            {
                folderID = id;
            }
            else if (IsUIVisible)
            {
                IFiwFilePickerSave picker = WFilePickers.CreateSave(server);
                if (picker.ShowDialog(ContextItems.ObjectByName("ActiveWindowHWnd") as IntPtr? ?? IntPtr.Zero) != true)
                {
                    return null;
                }
                // The picker writes the profile under output_data (001's WebFormJson).
                target = WDocProfileManager.CreateEnhancedDocumentObjectFromJSON(JObject.Parse(picker.NewDocument.Json)["output_data"]?.ToString(), server.Url, null, null);
                folderID = (string)JObject.Parse(picker.SaveLocation.Json)["id"];
            }
            if (string.IsNullOrEmpty(folderID))
            {
                Log.Warn("no folder to save the new document to");
                return null;
            }

            target = target ?? new WDocument();
            string database = WIDManager.DatabaseOf(folderID);
            string json = null;
            Client(server).GetVirtualDocument(database, out string reserved, ref json);
            WDocProfileManager.GetDBNumVerFromID(reserved, out long number, out long version);
            target.Database = database;
            target.ServerName = server.Display_name;
            target.Parent_ID = folderID;
            target.VirtualID = reserved;
            target.ID = reserved;
            target.DocNum = number;
            target.VersionNumber = version;
            target.DocExtension = Extension;
            if (string.IsNullOrEmpty(target.Description))
            {
                target.Description = ActiveFile?.DefaultDescription ?? Path.GetFileNameWithoutExtension(ActiveFile?.Name);
            }
            if (string.IsNullOrEmpty(target.Class))
            {
                target.Class = "DOC";
            }
            if (string.IsNullOrEmpty(target.Type))
            {
                target.Type = Extension.ToUpperInvariant();
            }
            if (string.IsNullOrEmpty(target.Author))
            {
                target.Author = server.LoginUserID;
            }
            return target;
        }

        /// <summary>The second run: uploads the saved file as the new document or version.</summary>
        private int Upload(IWDocument pending)
        {
            VirtualDocument = null;
            IWWeldaVoServer server = ServerOf(pending);
            if (!Connect(server))
            {
                throw new InvalidOperationException($"{server?.Display_name} is not connected");
            }

            string path = pending.FilePath;
            bool keep = FileLockOption == IWEnumFileLockOption.WS_FileLock_KeepCheckedOut;
            WDocProfileManager.GetDBNumVerFromID(pending.VirtualID, out long number, out _);
            IWDocument source = number > 0 ? server.RestAgency.DocumentAgent.GetDocument(new WObject(pending.Database, $"{pending.Database}!{number}", pending.ServerName)) : null;
            IWDocument saved;
            string comment = ContextItems.ObjectByName("weldaVo.Save.Comment") as string, json = null;
            if (source != null)
            {
                saved = server.RestAgency.DocumentAgent.CreateNewVersion(source, path, comment, keep);
            }
            else
            {
                IWFolder folder = new WFolder { ID = pending.Parent_ID, Database = pending.Database, ServerName = pending.ServerName };
                pending.IsVirtual = false;
                Client(server).UploadFileToFolder(folder, path, pending, keep ? IWEnumFileLockOption.WS_FileLock_KeepCheckedOut : IWEnumFileLockOption.iwFileUnlock, comment, out saved, ref json);
            }
            if (saved == null)
            {
                pending.IsVirtual = true;
                throw new IOException($"the server refused {Path.GetFileName(path)}");
            }

            saved.ServerName = server.Display_name;
            saved.FilePath = path;
            saved.Hash = null;
            WDocProfileManager.WriteDocumentProfile(saved, path);
            ReturnWDocument = new WAddinFile { FullName = path, WDocument = saved, Object = ActiveFile?.Object, FileType = EnumFileType.Online };
            FileSaveDisposition = DefaultDisposition;
            Log.Info($"saved {path} as {saved.ID}");
            return 0;
        }
    }
}
