/*
 * Handles opening documents in the file picker. It builds on the base presenter by setting up a
 * single open action and restricting selection to openable objects. It reacts to grid and
 * work-panel events by closing the dialog or relabelling the action button. The current selection
 * is gathered from selected versions or from grid items, with shortcuts resolved. After a
 * successful open, the location is saved as a tab-separated string keyed by the server's display
 * name. The next open reads that string back to rebuild a starting container, and analytics events
 * record the view, open type and item count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using weldaVo.Common.Properties;
using weldaVo.IWInterfaces;
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.DataGrid;
using weldaVo.iwFilePicker.DataService;
using weldaVo.iwFilePicker.SearchPanel;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using weldaVo.Work.Tools;
using weldaVo.Work.Tools.WPickerData;
using iwPortable;
using Newtonsoft.Json.Linq;

namespace weldaVo.iwFilePicker
{
    /// <summary>
    /// Instances are normally obtained through CreateInstance rather than the protected
    /// constructor.
    /// </summary>
    public class FilePickerOpenPresenter : FilePickerPresenter, IFilePickerOpenPresenter, IFiwFilePickerOpen
    {
        /// <summary>
        /// Custom metadata field name read once from configuration and passed to every client
        /// search in CreateClientContainer.
        /// </summary>
        private readonly string _customTable;

        protected FilePickerOpenPresenter(
            IFilePickerView view,
            IWWeldaVoServer server,
            IWWeldaVoServers servers,
            IWEnumFormType formType)
            : base(view, server, servers, formType)
        {
            // Initialize runs before the handlers are attached, and UnRegisterEventHandlers
            // detaches exactly these two handlers.
            _customTable = new FilePickerConfiguration().CustomTabMetadataField;
            Initialize();
            GridPresenter.OpenDocument += GridPresenter_OpenDocument;
            WorkPanelPresenter.VersionSelectionChanged += WorkPanelPresenter_OnVersionSelectionChanged;
        }

        private void Initialize()
        {
            // Only openable objects may be selected, and Caption is set to the localized open
            // label, which also becomes the action's description.
            AllowedFileSelectionTypes = new WAllowedFileSelectionTypes(IWEnumObjectSelectionType.swOpenable);
            Caption = LocalizableResources.OP_OPEN;
            var action = new WAction(Caption);
            var actions = new WActions {action};
            // The list holds one action, and it is then made the selected action, so the bottom
            // bar starts with a single open choice.
            SetActions(actions, false);
            SetAction(action);
        }

        private void GridPresenter_OpenDocument(object sender, IFilePickerDocument e)
        {
            // Opening a document from the grid closes the dialog with a true result, so ShowDialog
            // goes on to save the location and track "Item Opened".
            View.DialogResult = true;
            View.Close();
        }

        private void WorkPanelPresenter_OnVersionSelectionChanged(object sender, object[] e)
        {
            // Outlook callers keep their own button label, and an empty version selection leaves
            // the current label unchanged.
            if (OpenFormCaller == OpenFormCallerType.Outlook
                || !e.Any())
            {
                return;
            }

            // Only the first selected version is used for the label, and only when it is a
            // document.
            if (!(e[0] is IWDocument document))
            {
                return;
            }

            // The label becomes the default action's description followed by the localized version
            // text formatted with the first document's version number.
            BottomBarPresenter.ActionButtonText =
                $"{BottomBarPresenter.DefaultAction.Description} {string.Format(LocalizableResources.C_VERSION, document.VersionNumber)}";
        }

        protected override void GridPresenter_OnGotFocus(object sender, EventArgs e)
        {
            base.GridPresenter_OnGotFocus(sender, e);
            if (OpenFormCaller == OpenFormCallerType.Outlook)
            {
                return;
            }

            // When the grid gets focus, the version label is replaced by the first action's
            // description, or by the localized open label if no actions exist.
            BottomBarPresenter.ActionButtonText = BottomBarPresenter.Actions.Any()
                ? BottomBarPresenter.Actions[0].Description
                : LocalizableResources.OP_OPEN;
        }

        protected override IFilePickerContainer SetTypeFilters(IFilePickerContainer container)
        {
            // The type filter index is mapped through GetBrowseFilterIndex against
            // DocumentTypeFilters before being applied.
            return SetWTypeFilters(container, DocumentTypeFilters,
                GetBrowseFilterIndex(DocumentTypeFilters, SelectedTypeFilterIndex));
        }

        protected override void Dispose(bool disposing)
        {
            // Handlers are detached before the base class disposes, so grid and work-panel events
            // no longer reach this presenter.
            UnRegisterEventHandlers();
            base.Dispose(disposing);
        }

        protected override void UnRegisterEventHandlers()
        {
            base.UnRegisterEventHandlers();
            GridPresenter.OpenDocument -= GridPresenter_OpenDocument;
            WorkPanelPresenter.VersionSelectionChanged -= WorkPanelPresenter_OnVersionSelectionChanged;
        }

        public override bool? ShowDialog(nint parent)
        {
            // A false result is tracked as a cancel. A null result returns without tracking, and a
            // true result with no selection returns without saving a location.
            var result = base.ShowDialog(parent);
            if (result == false)
            {
                Track("Open Dialog Cancelled");
                return result;
            }

            if (result == null)
            {
                return null;
            }

            // Reading SelectedWObjects here also sets IsVersionSelected, which
            // GetFilePickerAnalyticInfo later uses for the open type.
            if (!(SelectedWObjects?.Count > 0))
            {
                return result;
            }

            // Example: with no search type and a recent-documents container, the saved value is
            // the recent-workspaces quick-link name followed by two empty tab-separated fields.
            var openLocation = FormatOpenLocation(ToolbarPresenter.Current,
                SearchTabPresenter?.SearchItem?.SearchType);
            WriteLastOpenLocation(ActiveServer.Display_name, openLocation);
            Track("Item Opened");
            return result;
        }

        public System.Windows.Forms.DialogResult ShowModal()
        {
            // A true result maps to OK, while both false and null map to Cancel.
            return ShowDialog(IntPtr.Zero) == true
                ? System.Windows.Forms.DialogResult.OK
                : System.Windows.Forms.DialogResult.Cancel;
        }

        public System.Windows.Forms.DialogResult ShowModal(System.Windows.Forms.IWin32Window owner)
        {
            // The owner is not used, and the dialog is shown with a zero parent handle.
            return ShowModal();
        }

        public string UrlRoute { get; set; }

        public event WAuthRequiredEventHandler PickerAuthRequired;

        #region IWFilePicker Members

        public string Caption
        {
            // Caption is stored in FormText, so Initialize setting Caption also sets the form
            // title.
            get => FormText;
            set => FormText = value;
        }

        public bool MultipleSelection { get; set; }

        public bool MultipleVersionSelection
        {
            get => WorkPanelPresenter.MultipleVersionSelection;
            set => WorkPanelPresenter.MultipleVersionSelection = value;
        }

        public ArrayList DocumentTypeFilters { get; set; }

        public uint SelectedDocumentTypeFilterIndex
        {
            get => SelectedTypeFilterIndex;
            set => SelectedTypeFilterIndex = value;
        }

        public uint SelectedTypeFilterIndex { get; set; }

        public WAllowedFileSelectionTypes AllowedFileSelectionTypes
        {
            // Each get builds a new wrapper from AllowedSelectionTypes, and each set stores the
            // value as an ArrayList.
            get => new WAllowedFileSelectionTypes(AllowedSelectionTypes);
            set => AllowedSelectionTypes = value.ToArrayList();
        }

        public bool OfflineMode { get; set; }

        public bool ProgressivePageLoading { get; set; }

        public string Locale { get; set; }
        #endregion

        #region IWFilePicker2 Members

        public Work.Tools.WPickerData.WObjects SelectedDocuments
        {
            get
            {
                // Builds a fresh collection on each read from each selected document's serialized
                // profile.
                var wObjects = new Work.Tools.WPickerData.WObjects();

                // The foreach casts every selected object to IWDocument.
                foreach (IWDocument selectedWObject in SelectedWObjects)
                {
                    string serializedProfile =
                        Com.weldaVo.iwCommandUtilities.WDocProfileManager.GetSerializedProfileFromDoc(
                            selectedWObject);

                    JObject o = null;

                    try
                    {
                        // A profile that is not valid JSON is logged and skipped, because o stays
                        // null.
                        o = JObject.Parse(serializedProfile);
                    }
                    catch
                    {
                        Log.Warn($"Not valid json file: {serializedProfile}");
                    }

                    // Only a doc_profile token that has values is added. For example,
                    // {"doc_profile":{}} is skipped, and the token's JSON text becomes the new
                    // object.
                    var token = o?.SelectToken("doc_profile");

                    if (token != null && token.HasValues)
                    {
                        wObjects.Add(new Work.Tools.WPickerData.WObject(token.ToString()));
                    }
                }

                return wObjects;
            }
        }

        /// <summary>
        /// Null unless the current toolbar location is a folder, as decided by ParentObject.
        /// </summary>
        public string SelectedDocumentsParentID => ParentObject?.ID;

        public WAction SelectedAction => SelectedWAction;
        #endregion

        #region  IWFilePicker3
        public bool MultipleSelect
        {
            get => MultipleSelection;
            set => MultipleSelection = value;
        }

        public bool MultipleVersionSelect
        {
            get => MultipleVersionSelection;
            set => MultipleVersionSelection = value;
        }

        public override IWObjects SelectedWObjects
        {
            get
            {
                // The flag is reset on every read, so it always reflects the most recent
                // computation.
                IsVersionSelected = false;
                var objects = new iwObjects.WObjects();
                // Selected versions take precedence, and the grid selection is used only when no
                // version is selected.
                if (WorkPanelPresenter.SelectedVersions.Any())
                {
                    IsVersionSelected = true;
                    WorkPanelPresenter.SelectedVersions.OfType<IWObject>().ToList()
                       .ForEach(wObj => objects.AddItem(wObj));
                }
                else
                {
                    // Grid items without an object are dropped, shortcuts are replaced by their
                    // targets, and shortcuts that resolve to null are dropped.
                    foreach (var wObj in GridPresenter.SelectedItems
                       .OfType<IFilePickerDocument>()
                       .Where(doc => doc.WObject != null)
                       .Select(item =>
                           FilePickerDataServiceBase.IsShortcut(item.WObject)
                               ? FilePickerDataServiceBase.ResolveShortcut(item.WObject)
                               : item.WObject)
                       .Where(target => target != null))
                    {
                        objects.AddItem(wObj);
                    }
                }

                return objects;
            }
        }

        public IWObject ParentObject
        {
            get
            {
                var obj = ToolbarPresenter.Current?.WObject;
                // The workspace check comes first, so an object that is both a workspace and a
                // folder yields null. Any other object type also yields null.
                return obj is IWWorkspace _ ? null : obj is IWFolder _ ? obj : null;
            }
        }

        public bool IsVersionSelected { get; set; }

        /// <summary>
        /// A replaceable static factory. By default it uses a plugin loaded for the server and form
        /// type, and it creates this presenter only when the loader returns null.
        /// </summary>
        public static Func<IFilePickerView, IWWeldaVoServer, IWWeldaVoServers, IWEnumFormType, IFiwFilePickerOpen>
            CreateInstance
        { get; set; } =
            (view, server, servers, formType) => WUIPluginLoader.Load<IFiwFilePickerOpen>(server, formType)
                                                 ?? new FilePickerOpenPresenter(view, server, servers, formType);

        public WOpenTypeFilters TypeFilters { get; set; }

        #endregion

        protected override IFilePickerContainer GetStartingLocation()
        {
            // The connect-file-open form always starts in portable recent documents backed by the
            // shared portable cache and ignores any saved location.
            if (_formType == IWEnumFormType.swFormConnectFileOpen)
            {
                return SetWTypeFilters(
                    new CFilePickerPortableRecentDocuments(ActiveServer, iwPortableCache.GetInstance()),
                    DocumentTypeFilters, GetBrowseFilterIndex(DocumentTypeFilters, SelectedTypeFilterIndex));
            }

            // A location saved by a previous successful open takes priority over the other
            // starting points.
            var container = GetLastOpenLocation(ActiveServer);
            if (container != null)
            {
                return SetWTypeFilters(container, DocumentTypeFilters,
                    GetBrowseFilterIndex(DocumentTypeFilters, SelectedTypeFilterIndex));
            }

            // Falls back to the browse start location, then to the office settings' last location
            // for this server.
            var lastLocation = GetBrowseStartLocation()
                               ?? WOptionsSettings.Office.GetLastLocation(ActiveServer.Display_name);

            // With no known location, the picker starts in recent documents.
            if (lastLocation == null)
            {
                return SetWTypeFilters(
                    new CFilePickerRecentDocuments(ActiveServer.RestAgency, ActiveServer),
                    DocumentTypeFilters,
                    GetBrowseFilterIndex(DocumentTypeFilters, SelectedTypeFilterIndex));
            }

            // The saved folder is looked up by database and ID. If the lookup fails, recent
            // documents is used instead, and every branch applies the same type filters.
            var folder = ActiveServer.RestAgency.FolderAgent.GetFolder(lastLocation.Database, lastLocation.ID);
            IFilePickerContainer presenter =
                folder != null
                    ? new CFilePickerFolder(ActiveServer.RestAgency, ActiveServer, folder)
                    : new CFilePickerRecentDocuments(ActiveServer.RestAgency, ActiveServer);

            return SetWTypeFilters(presenter, DocumentTypeFilters,
                GetBrowseFilterIndex(DocumentTypeFilters, SelectedTypeFilterIndex));
        }

        public override Dictionary<string, object> GetFilePickerAnalyticInfo(string eventId)
        {
            var customDimsDict = new Dictionary<string, object>();

            // Events other than cancel and open are delegated to the base class.
            if (eventId != "Open Dialog Cancelled" && eventId != "Item Opened")
            {
                return base.GetFilePickerAnalyticInfo(eventId);
            }

            customDimsDict["activeView "] = FilePickerSegmentHandler.GetActiveView();

            // A cancel records only the active view.
            if (eventId != "Item Opened")
            {
                return customDimsDict;
            }

            // The open type is computed before SelectedWObjects is read again, so it uses the
            // version flag left by the earlier read in ShowDialog.
            customDimsDict["openType"] = GetOpenType(SelectedCommand, IsVersionSelected);
            customDimsDict["numItemsSelected"] = SelectedWObjects.Count;

            return customDimsDict;
        }

        /// <summary>
        /// Maps the command numbers 30, 33, 31 and 36 to labels. Any other number gives "open", and
        /// with a selected version it gives "open selected version" only for 30. Example: 33 with a
        /// version gives "open selected version read-only".
        /// </summary>
        private static string GetOpenType(uint selectedCmd, bool bVersionSelected)
        {
            var openType = "open";
            if (bVersionSelected)
            {
                switch (selectedCmd)
                {
                    case 30:
                        openType = "open selected version";
                        break;
                    case 33:
                        openType = "open selected version read-only";
                        break;
                    case 31:
                        openType = "open selected version as copy";
                        break;
                    case 36:
                        openType = "open selected version in protected view";
                        break;
                }

                return openType;
            }

            switch (selectedCmd)
            {
                case 30:
                    openType = "open";
                    break;
                case 33:
                    openType = "open read-only";
                    break;
                case 31:
                    openType = "open as copy";
                    break;
                case 36:
                    openType = "open in protected view";
                    break;
            }

            return openType;
        }

        protected override SearchType GetDefaultSearchTypeByWorkFlow()
        {
            // Outlook callers search documents and emails, while other callers search documents
            // only.
            return OpenFormCaller != OpenFormCallerType.Outlook ? SearchType.Documents : SearchType.Docs_And_Emails;
        }

        private static string FormatOpenLocation(IFilePickerContainer container, SearchType? searchType)
        {
            // Unmatched containers or objects produce an empty string.
            var location = string.Empty;
            if (searchType == null)
            {
                // Without a search type, the location is a quick-link view named by the
                // container's type.
                switch (container)
                {
                    case IFilePickerRecentDocuments _:
                        location = $"{IWEnumBrowseObjectType.swRecentWorkspaces}\t{string.Empty}\t{string.Empty}";
                        break;
                    case IFilePickerCheckedOutDocuments _:
                        location = $"{IWEnumBrowseObjectType.swCheckedoutMyWorkspaces}\t{string.Empty}\t{string.Empty}";
                        break;
                    case IFilePickerMyFavorites _:
                        location = $"{IWEnumBrowseObjectType.swMyFavoriteWorkspaces}\t{string.Empty}\t{string.Empty}";
                        break;

                    case IFilePickerRecentEMails _:
                        location = $"{IWEnumBrowseObjectType.swRecentEMails}\t{string.Empty}\t{string.Empty}";
                        break;

                    case IFilePickerMyFiledEMails _:
                        location = $"{IWEnumBrowseObjectType.swFiledEMails}\t{string.Empty}\t{string.Empty}";
                        break;
                }
            }
            else
            {
                // With a search type, the location is the searched workspace or client plus the
                // search type's name.
                switch (container.WObject)
                {
                    case IWWorkspace workspace:
                        location = $"{WSTypes.WST_WORKSPACE}\t{workspace.ID}\t{searchType}";
                        break;
                    case IWClient client:
                        // The client's database and ID are joined with '!', which
                        // CreateClientContainer splits apart again.
                        location = $"{WSTypes.WST_Client}\t{client.Database + "!" + client.ID}\t{searchType}";
                        break;
                }
            }

            return location;
        }

        private IFilePickerContainer GetLastOpenLocation(IWWeldaVoServer server)
        {
            if (server == null)
            {
                return null;
            }

            // The saved entry is an array whose length selects the kind of container to rebuild.
            var mruItem = ReadLastOpenLocation(server.Display_name);
            if (mruItem == null || mruItem.Length == 0)
            {
                return null;
            }

            // One element is a quick-link browse type. Three elements are a workspace or client
            // type, an ID and a search type. Any other shape returns null, so GetStartingLocation
            // falls back.
            switch (mruItem.Length)
            {
                case 1 when Enum.TryParse(mruItem[0], out IWEnumBrowseObjectType type):
                    return CreateQuickLinkContainer(server, type);

                case 3 when Enum.TryParse(mruItem[0], out WSTypes mruType) && mruType == WSTypes.WST_WORKSPACE:
                    return CreateWorkspaceContainer(server, mruItem[1], mruItem[2]);

                case 3 when Enum.TryParse(mruItem[0], out WSTypes clientType) && clientType == WSTypes.WST_Client:
                    return CreateClientContainer(server, mruItem[1], mruItem[2]);
            }

            return null;
        }

        private IFilePickerContainer CreateClientContainer(IWWeldaVoServer server, string id, string searchType)
        {
            // The saved search type must parse, and non-Outlook callers reject email searches,
            // because their default search excludes emails.
            if (server == null || !Enum.TryParse(searchType, out SearchType sType))
            {
                return null;
            }

            if (OpenFormCaller != OpenFormCallerType.Outlook)
            {
                if (sType == SearchType.Emails || sType == SearchType.Docs_And_Emails)
                {
                    return null;
                }
            }

            // The ID must split into exactly two non-empty parts: the database and the client
            // alias.
            var idSplit = id.Split(new[] {'!'}, StringSplitOptions.RemoveEmptyEntries);
            if (idSplit.Length != 2)
            {
                return null;
            }

            WRestQuery query =
                new WRestQuery
                {
                    {"alias", idSplit[1]}
                };

            // Clients are searched by alias in the custom table. Only the first match is used, and
            // hasMoreRows is not consulted.
            var clients = server.RestAgency.MiscAgent.SearchClients(
                idSplit[0], _customTable, query, out var hasMoreRows);

            if (clients == null || clients.Length == 0)
            {
                return null;
            }

            var client = new CFilePickerClient(server.RestAgency, server, clients[0]);
            // A search item is built for the container and then its search type is overwritten
            // with the saved one.
            client.SearchItem = GridPresenter.BuildSearchItem(client);
            client.SearchItem.SearchType = sType;
            return client;
        }

        private IFilePickerContainer CreateWorkspaceContainer(IWWeldaVoServer server, string id, string searchType)
        {
            // Same search-type checks as for clients, and a saved None search type also yields no
            // container.
            if (server == null || !Enum.TryParse(searchType, out SearchType type))
            {
                return null;
            }

            if (OpenFormCaller != OpenFormCallerType.Outlook)
            {
                if (type == SearchType.Emails || type == SearchType.Docs_And_Emails)
                {
                    return null;
                }
            }

            // GetWObjectFromId returns null for malformed IDs.
            var wObject = GetWObjectFromId(id);
            var workspace = server.RestAgency.WorkspaceAgent.GetWorkspaceProperties(wObject);
            if (workspace == null || type == SearchType.None)
            {
                return null;
            }

            var container = new CFilePickerWorkspace(server, workspace);
            container.SearchItem = GridPresenter.BuildSearchItem(container);
            container.SearchItem.SearchType = type;
            return container;
        }

        private IFilePickerContainer CreateQuickLinkContainer(IWWeldaVoServer server, IWEnumBrowseObjectType type)
        {
            // Email quick links are rebuilt only for Outlook callers, and any other type returns
            // null.
            switch (type)
            {
                case IWEnumBrowseObjectType.swRecentWorkspaces:
                    return new CFilePickerRecentDocuments(server.RestAgency, server);
                case IWEnumBrowseObjectType.swCheckedoutMyWorkspaces:
                    return new CFilePickerCheckedoutDocuments(server.RestAgency, server);
                case IWEnumBrowseObjectType.swMyFavoriteWorkspaces:
                    return new CFilePickerMyFavorites(server.RestAgency, server);

                case IWEnumBrowseObjectType.swRecentEMails when OpenFormCaller == OpenFormCallerType.Outlook:
                    return new FilePickerRecentEmails(server);

                case IWEnumBrowseObjectType.swFiledEMails when OpenFormCaller == OpenFormCallerType.Outlook:
                    return new CFilePickerMyFiledEMails(server);
            }

            return null;
        }

        private static IWObject GetWObjectFromId(string id)
        {
            // Malformed IDs are rejected before parsing, and any exception from FromID is
            // swallowed, so the result is null instead of a thrown error.
            if (!WFolder.IsWellFormedIdString(id))
            {
                return null;
            }

            try
            {
                return iwObjects.WObject.FromID(id);
            }
            catch
            {
                // ignored
            }

            return null;
        }
    }
}
