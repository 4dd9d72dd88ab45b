/*
 * Drives the save variant of the file picker, building on the shared picker presenter.
 * Construction sets the caption and allows only folders as save locations. It also installs empty
 * type filters, a placeholder new document and a single action. Opening the dialog fills the
 * filters in the background when none were supplied, and picks a starting container.
 * ReturnedProfile then completes the placeholder from the chosen folder, typed name and selected
 * type, and serializes it as JSON. Most state is forwarded to the toolbar and bottom-bar
 * presenters.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using weldaVo.Common.Properties;
using weldaVo.IWInterfaces;
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.DataGrid;
using weldaVo.iwFilePicker.DataService;
using weldaVo.iwFilePicker.WObjectWrappers;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using weldaVo.Work.Tools;
using weldaVo.Work.Tools.WPickerData;
using iwPortable;

namespace weldaVo.iwFilePicker
{
    public class FilePickerSavePresenter : FilePickerPresenter, IFilePickerSavePresenter, IFiwFilePickerSave
    {
        /// <summary>
        /// Settable factory: a plugin loaded for this server and form type takes precedence, and
        /// the built-in presenter is created only when the loader returns null.
        /// </summary>
        public static Func<IFilePickerView, IWWeldaVoServer, IWWeldaVoServers, IWEnumFormType, IFiwFilePickerSave> CreateInstance { get; set; } = (view, server, servers, formType) =>
            WUIPluginLoader.Load<IFiwFilePickerSave>(server, formType) ??
            new FilePickerSavePresenter(view, server, servers, formType);

        /// <summary>
        /// Assigned only by InitializeDefaultTypeFilters; while it is null, ReturnedProfile leaves
        /// the document type unset.
        /// </summary>
        private WAppTypes _appTypes;

        #region Constructor
        protected FilePickerSavePresenter(IFilePickerView view, IWWeldaVoServer server, IWWeldaVoServers servers, IWEnumFormType formType = IWEnumFormType.FormType_Save) : base(view, server, servers, formType)
        {
            Initialize();
        }
        private void Initialize()
        {
            Caption = LocalizableResources.IDS_SAVE_DIALOG_TITLE;
            // Only folders may be picked as the save location.
            AllowedSaveLocationSelectionTypes = new WAllowedSaveLocationSelectionTypes(new ArrayList { "folder" });
            TypeFilters = new WSaveTypeFilters();
            // Placeholder for the document to be saved; ReturnedProfile later fills in its name,
            // type, database and workspace.
            Document = new WDocumentWrapper(new WDocument { ID = "new", ServerName = ActiveServer.Display_name, DefaultSecurity = "public", EffectiveRights = WSAccessRights.read_write },
                ActiveServer);

            // A single action named after the caption is registered and selected, which
            // SelectedAction then reports.
            WAction action = new WAction(Caption, 0);
            WActions actions = new WActions { action };
            SetActions(actions, false);
            SetAction(action);
        }
        #endregion Constructor

        #region Private Members

        protected override IFilePickerContainer SetTypeFilters(IFilePickerContainer container)
        {
            return SetWSaveTypeFilters(container);
        }

        #endregion Private Members

        #region IWNewProfilePicker / IFiwFilePickerSave / IFiwProfilePicker

        public DialogResult ShowModal()
        {
            return ShowDialog(IntPtr.Zero) == true ? DialogResult.OK : DialogResult.Cancel;
        }

        /// <summary>
        /// The owner window is ignored; the dialog is shown with no parent handle.
        /// </summary>
        public DialogResult ShowModal(IWin32Window owner)
        {
            return ShowModal();
        }

        public override bool? ShowDialog(nint parent)
        {
            // The background population is not awaited, so the dialog can open before the filters
            // arrive, and TypeFilters is assigned from a thread-pool thread.
            if (TypeFilters == null || TypeFilters.Count == 0)
            {
                Task.Run(() => InitializeDefaultTypeFilters(ActiveServer.TypesMapping));
            }

            var result = base.ShowDialog(parent);
            if (result.HasValue && result.Value)
            {
                // Only a confirmed dialog records the last location, keyed by the server's display
                // name with an empty location string.
                WriteLastOpenLocation(ActiveServer.Display_name, string.Empty);
            }

            return result;
        }

        /// <summary>
        /// Each read mutates Document before serializing it, and NewDocument reads this property
        /// too, so repeated reads rewrite the same document.
        /// </summary>
        public override string ReturnedProfile
        {
            get
            {
                // Anything other than a folder at the toolbar's current position yields an empty
                // string instead of JSON.
                if (!(ToolbarPresenter.Current?.WObject is IWFolder folder)) return string.Empty;
                if (folder is IWFolderShortcut shortcutfolder)
                {
                    // If the shortcut does not resolve to a folder, folder becomes null and the
                    // JSON is built without a location below.
                    folder = FilePickerDataServiceBase.ResolveShortcut(shortcutfolder) as IWFolder;
                }
                Document.SetAttributeByID(WSProfileAttributeID.imProfileName, SavedFileName);
                if (_appTypes != null)
                {
                    // Filter indexes match positions in the server's type list only when the
                    // filters were built from that list, which is the only time _appTypes is set.
                    SetDocumentType(Document, _appTypes, SelectedTypeFilterIndex);
                }
                if (null == folder)
                    return WebFormJson.GetFileSaveFormReturnedJson(null, Document);

                // Reset so the profile describes a new first version placed in the chosen folder's
                // database and workspace.
                Document.ID = "new";
                Document.VersionNumber = 0;
                Document.Database = folder.Database;
                Document.workspace_id = folder.Workspace_ID;
                Document.workspace_name = folder.Workspace_Name;
                return WebFormJson.GetFileSaveFormReturnedJson(folder, Document);
            }
        }

        public string UrlRoute { get; set; }

        public event WAuthRequiredEventHandler PickerAuthRequired;

        public string Caption { get => FormText; set => FormText = value; }

        /// <summary>
        /// Converts on every access: the getter returns a fresh ArrayList and the setter wraps the
        /// given list.
        /// </summary>
        public ArrayList SaveTypeFilters
        {
            get => TypeFilters.ToArrayList();
            set => TypeFilters = new WSaveTypeFilters(value);
        }

        public WSaveTypeFilters TypeFilters
        {
            get => BottomBarPresenter.FileTypeFilters;
            set { BottomBarPresenter.FileTypeFilters = value; }
        }

        public uint SelectedTypeFilterIndex
        {
            // The bottom bar stores the index as int; the two casts convert between that int and
            // this uint view.
            get => (uint)BottomBarPresenter.SelectedFileTypeFilterIndex;
            set { BottomBarPresenter.SelectedFileTypeFilterIndex = (int)value; }
        }

        public string FileNameWithoutExtension { get; set; }

        public string StartingProfileAsJson { get; set; }

        public string OriginalDocumentID { get; set; }

        public bool OfflineMode { get; set; }

        public bool ProgressivePageLoading { get; set; }

        public WAllowedSaveLocationSelectionTypes AllowedSaveLocationSelectionTypes
        {
            // Stored in the base class as an ArrayList and rewrapped on every read.
            get => new WAllowedSaveLocationSelectionTypes(AllowedSelectionTypes);
            set => AllowedSelectionTypes = value.ToArrayList();
        }

        /// <summary>
        /// Serializes the folder the toolbar currently shows; a current object that is not a folder
        /// is passed on as null.
        /// </summary>
        public WPickerData.WObject SaveLocation => new WPickerData.WObject(WebFormJson.GetFolderAsJson(ToolbarPresenter.Current?.WObject as IWFolder));

        public WPickerData.WObject NewDocument => new WPickerData.WObject(ReturnedProfile);

        public WObjectPermissions NewDocumentPermissions { get; }

        public WAction SelectedAction => SelectedWAction;

        public string FileName { get; }

        public string SavedFileName
        {
            get => BottomBarPresenter.SaveFileName;
            set => BottomBarPresenter.SaveFileName = value;
        }

        public IWDocument StartingDocument { get => Document; set => Document = value; }

        public IWDocument Document { get => BottomBarPresenter.Document; set => BottomBarPresenter.Document = value; }

        /// <summary>
        /// Holds at most one object: the current folder with any shortcut resolved, or nothing when
        /// the current object is not a folder.
        /// </summary>
        public override IWObjects SelectedWObjects
        {
            get
            {
                var result = new iwObjects.WObjects();
                if (!(ToolbarPresenter.Current?.WObject is IWFolder folder)) return result;
                if (FilePickerDataServiceBase.IsShortcut(folder))
                {
                    folder = (IWFolder)FilePickerDataServiceBase.ResolveShortcut(folder);
                }
                result.AddItem(folder);
                return result;
            }
        }

        public ArrayList OpenTypeFilters { get; set; }
        public uint SelectedOpenTypeFilterIndex { get; set; }

        /// <summary>
        /// Without open filters the container is returned untouched; otherwise OpenTypeFilters and
        /// the index derived from SelectedOpenTypeFilterIndex are applied.
        /// </summary>
        private IFilePickerContainer SetWSaveTypeFilters(IFilePickerContainer filePickerContainer)
        {
            if (OpenTypeFilters == null) return filePickerContainer;
            return SetWTypeFilters(filePickerContainer, OpenTypeFilters, GetBrowseFilterIndex(OpenTypeFilters, SelectedOpenTypeFilterIndex));
        }
        #endregion IWNewProfilePicker

        /// <summary>
        /// Tried in order: offline save form, existing document's parent folder, offline-virtual
        /// document's workspace, browse start or remembered location, then recent folders; every
        /// returned container passes through SetWSaveTypeFilters.
        /// </summary>
        protected override IFilePickerContainer GetStartingLocation()
        {
            IFilePickerContainer defaultContainer;
            
            // For Portable Save mode, use portable-specific containers backed by the local cache
            if (_formType == IWEnumFormType.FormType_Save_Offline)
            {
                IWWorkspace offlineWorkspace = GetOfflineDocumentWorkspace(Document);
                if (offlineWorkspace != null)
                {
                    // Show folders within the current offline workspace
                    return SetWSaveTypeFilters(new CFilePickerPortableWorkspace(ActiveServer, iwPortableCache.GetInstance(), offlineWorkspace));
                }
                else
                {
                    // Fall back to portable recent workspaces
                    return SetWSaveTypeFilters(new CFilePickerPortableRecentWorkSpaces(ActiveServer, iwPortableCache.GetInstance()));
                }
            }
            
            // Default for standard save - recent folders
            defaultContainer = new CFilePickerRecentFolders(ActiveServer, 0, true);
            // A failure in any of the server lookups below is logged, and recent folders are used
            // instead of ending the dialog.
            try
            {
                if (WDocument.IsWellFormedIdString(Document.ID, WDocument.WDocumentIdKind.WDocumentIdKindDocument))
                {
                    // A well-formed existing document ID starts in that document's parent folder,
                    // or in recent folders if the path cannot be resolved.
                    IFilePickerContainer parents = GetDocumentParent(Document) ?? defaultContainer;
                    return SetWSaveTypeFilters(parents);
                }

                if (Document?.IsOfflineVirtual ?? false)
                {
                    // The document's Parent_ID is looked up as a workspace, and recent folders are
                    // used when none comes back.
                    var parentWObject = new iwObjects.WObject(Document.Database, Document.Parent_ID);
                    IWWorkspace workspace = ActiveServer.RestAgency.WorkspaceAgent.GetWorkspaceProperties(parentWObject);
                    IFilePickerContainer parent = workspace is null ? defaultContainer : new CFilePickerWorkspace(ActiveServer, workspace);
                    return SetWSaveTypeFilters(parent);
                }

                // An explicit browse start takes precedence over the location remembered for this
                // server.
                IWObject startLocation = GetBrowseStartLocation() ?? WOptionsSettings.Office.GetLastLocation(ActiveServer.Display_name);
                if (startLocation == null)
                {
                    return SetWSaveTypeFilters(defaultContainer);
                }

                // The folder is fetched from the server by database and ID; a null result falls
                // back to recent folders.
                var folder = ActiveServer.RestAgency.FolderAgent.GetFolder(startLocation.Database, startLocation.ID);
                IFilePickerContainer parentContainer = folder is null ? defaultContainer : new CFilePickerFolder(ActiveServer.RestAgency, ActiveServer, folder);
                return SetWSaveTypeFilters(parentContainer);
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.Error, ex);
                return SetWSaveTypeFilters(defaultContainer);
            }
        }

        /// <summary>
        /// Returns null whenever any piece of the path is missing, so the caller can choose its
        /// default.
        /// </summary>
        private IFilePickerContainer GetDocumentParent(IWDocument document)
        {
            var pathResult = ActiveServer.RestAgency.DocumentAgent.GetDocumentPath(document);
            if (pathResult == null || pathResult.Length == 0)
                return null;

            var paths = pathResult[0] as object[];
            if (paths == null || paths.Length == 0)
                return null;

            // The last entry of the first path is used as the parent; with entries [W, A, B],
            // folder B is chosen.
            var parentFolder = paths[paths.Length - 1] as IWFolder;
            if (parentFolder == null)
                return null;

            // The folder is fetched again from the folder agent by database and ID, and that
            // result backs the container.
            var folder = ActiveServer.RestAgency.FolderAgent.GetFolder(parentFolder.Database, parentFolder.ID);
            return folder is null ? null : new CFilePickerFolder(ActiveServer.RestAgency, ActiveServer, folder);
        }

        /// <summary>
        /// Builds a workspace object from the file path without reading the cache. For a FilePath
        /// of x\y\doc.txt, ID becomes x\y and Description becomes y.
        /// </summary>
        private static IWWorkspace GetOfflineDocumentWorkspace(IWDocument document)
        {
            // No file path means no offline workspace, and the caller falls back to portable
            // recent workspaces.
            if (document == null || string.IsNullOrEmpty(document.FilePath))
                return null;

            // The offline workspace path is the parent directory of the document
            try
            {
                var directoryPath = System.IO.Path.GetDirectoryName(document.FilePath);
                if (string.IsNullOrEmpty(directoryPath))
                    return null;

                var dirInfo = new System.IO.DirectoryInfo(directoryPath);
                return new WWorkspace
                {
                    ID = System.IO.Path.GetDirectoryName(document.FilePath),
                    Description = dirInfo.Name,
                    Database = document.Database
                };
            }
            catch (Exception ex)
            {
                // GetDirectoryName or DirectoryInfo can throw on a malformed path; the error is
                // logged and treated as having no workspace.
                Log.PublishException(ExceptionType.Error, ex);
                return null;
            }
        }

        /// <summary>
        /// Labels read "Description (ID)", and indexes count from 0 in list order, so filter n maps
        /// to the n-th type, which SetDocumentType relies on.
        /// </summary>
        private void InitializeDefaultTypeFilters(IWAppTypes typesMapping)
        {
            _appTypes = (WAppTypes)typesMapping;
            var typeFilters = new WSaveTypeFilters();
            uint index = 0;
            foreach (IWAppType type in _appTypes.data)
            {
                typeFilters.Add(new WSaveTypeFilter($"{type.Description} ({type.ID})", index));
                index++;
            }
            TypeFilters = typeFilters;
        }
        /// <summary>
        /// Walks the type list to the given position; with index 2 the third type's ID is set, and
        /// an index past the end leaves the type unchanged.
        /// </summary>
        private static void SetDocumentType(IWDocument document, IWAppTypes appTypes, uint index)
        {
            uint i = 0;
            foreach (IWAppType type in ((WAppTypes)appTypes).data)
            {
                if (i == index)
                {
                    document.SetAttributeByID(WSProfileAttributeID.imProfileType, type.ID);
                    break;
                }
                i++;
            }
        }
    }
}
