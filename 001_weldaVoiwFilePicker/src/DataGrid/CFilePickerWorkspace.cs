using weldaVo.IWInterfaces;
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.DataService;
using weldaVo.iwFilePicker.Interface;
using weldaVo.iwFilePicker.SearchPanel;
using weldaVo.iwFilePicker.WObjectWrappers;
using weldaVo.iwObjects;
using iwPortable;
using System;
using System.Collections.Generic;
using System.Linq;
using weldaVo.Common.Properties;

namespace weldaVo.iwFilePicker.DataGrid
{
    /// <summary>
    /// A workspace or workspace shortcut wrapped for the grid; every property reads through the
    /// wrapper, and setters are ignored.
    /// </summary>
    public class CFilePickerWorkspace : CFilePickerContainer, IFilePickerWorkSpace
    {

        protected readonly IWWeldaVoServer _serverInstance;
        private readonly IWWorkspace _oWs ;
        private readonly IWWorkspaceShortcut _oWSShortcut;
        public CFilePickerWorkspace(IWWeldaVoServer serverInstance, IWObject oWObject)
        {
            _serverInstance = serverInstance;
            // Null fails fast; the first assignment is replaced with a wrapper in both branches
            // below.
            WObject = oWObject ?? throw new ArgumentNullException(nameof(oWObject));
            //Handle workspace folder shortcut Object
            if (oWObject is IWWorkspaceShortcut ws)
            {
                _oWSShortcut = new WWorkspaceShortcutWrapper(ws, _serverInstance);
                // A shortcut serves as both the workspace view and the shortcut, so shared
                // properties read from the shortcut while children come from its target.
                _oWs = _oWSShortcut;
                WObject = _oWSShortcut;
                IsShortCut = true;
            }
            else
            {
                // A non-workspace, non-shortcut object passes null here, so the properties below
                // would then fail when read.
                _oWs = new WWorkspaceWrapper(oWObject as IWWorkspace, _serverInstance);
                WObject = _oWs;
            }
        }
        public string ID { get { return _oWs.ID; } set { } }
        public string Client { get { return _oWs.Custom1; } set { } }
        public string Matter { get { return _oWs.Custom2; } set { } }
        public override string Name { get { return _oWs.Name; } set { } }
        public override string ImageKey { get { return _oWSShortcut == null ? "imWorkspace" : "imWorkspaceShortcut"; } set { } }
        public override string Author { get { return _oWs.Author; } set { } }
        public override string Description {
            get
            {
                var descriptionText = "";
                try
                {
                    // Shortcuts may throw here; the empty string keeps data binding from breaking.
                    descriptionText = _oWs.Description;
                }
                catch (Exception) { } //To avoid binding error as library shortcut does not have a description field
                return descriptionText;
            }

            set
            {
            }
        }
        public override DateTime? CreatedDate { get { return _oWs.CreateDate; } set { } }
        public override DateTime ModifiedDate { get { return _oWs.EditDate; } set { } }

        public SearchItem SearchItem { get; set; }
        public override IWObject WObject {
            get
            {
                return base.WObject;
            }
            // Sets NonShortCutName as well, to "" for null or an unknown type; the shortcut test
            // must come first if a shortcut is also an IWWorkspace.
            set
            {
                base.WObject = value;
                if (value == null)
                {
                    NonShortCutName = string.Empty;
                    return;
                }

                if (value is IWWorkspaceShortcut workspaceShortcut)
                {
                    NonShortCutName = workspaceShortcut.Name;
                    return;
                }

                if (value is IWWorkspace workspace)
                {
                    NonShortCutName = workspace.Name;
                    return;
                }
                NonShortCutName = string.Empty;
            }
        }

        public override void GetChildren()
        {
            try
            {
                var wsAgent = _serverInstance.RestAgency.WorkspaceAgent;
                // A shortcut lists the children of the workspace it points to, not of its own ID.
                var id = _oWSShortcut != null ? _oWSShortcut.TargetID : _oWs?.ID;
                var children = wsAgent.GetWorkspaceChildren(WObject.Database, id, Limit, out var overflow);
                Overflow = overflow;
                _listItems = FilePickerContainerCommon.GetFolderListItems(children, _serverInstance);
            }
            catch (Exception ex)
            {
                // Errors are only written to the console, so the list stays as it was.
                Console.WriteLine(ex);
            }
        }
        public override IFilePickerGridColumn[] GetColumns() {
            return new List<IFilePickerGridColumn>{ 
                new CFilePickerGridColumn("ImageKey", "ImageKey", DataGridColumnType.Image) ,
                new CFilePickerGridColumn(LocalizableResources.NATIVE_FILE_PICKER_NAMELABEL, "name", DataGridColumnType.Text),
                new CFilePickerGridColumn(LocalizableResources.NATIVE_FILE_PICKER_AUTHOR_LABEL, "author", DataGridColumnType.Text),
            }.ToArray();
        }

        /// <summary>
        /// Builds an offline workspace entry from cached portable data and copies every cached
        /// field into the profile.
        /// </summary>
        public static IFilePickerWorkSpace Convert(IWWeldaVoServer server, iwPortableCache service, iwPortableWorkspace portableWs) {
            var ws = new WWorkspace();
            ws.SetAttributeByID(WSProfileAttributeID.wsActivityDate, portableWs.activity_date);
            ws.SetAttributeByID(WSProfileAttributeID.wsAuthor, portableWs.author);
            ws.SetAttributeByID(WSProfileAttributeID.wsClass, portableWs.@class);
            ws.SetAttributeByID(WSProfileAttributeID.wsCreateDate, portableWs.create_date);
            ws.SetAttributeByID(WSProfileAttributeID.wsCustom1, portableWs.custom1);
            ws.SetAttributeByID(WSProfileAttributeID.wsCustom2, portableWs.custom2);
            ws.SetAttributeByID(WSProfileAttributeID.wsDatabase, portableWs.database);
            ws.SetAttributeByID(WSProfileAttributeID.wsDefaultSecurity, portableWs.default_security);
            ws.SetAttributeByID(WSProfileAttributeID.wsDescription, portableWs.description);
            ws.SetAttributeByID(WSProfileAttributeID.wsDocNumber, portableWs.document_number);
            ws.SetAttributeByID(WSProfileAttributeID.wsEditDate, portableWs.edit_date);
            ws.SetAttributeByID(WSProfileAttributeID.wsEditProfileDate, portableWs.edit_profile_date);
            ws.SetAttributeByID(WSProfileAttributeID.wsFileCreateDate, portableWs.file_create_date);
            ws.SetAttributeByID(WSProfileAttributeID.wsFileEditDate, portableWs.file_edit_date);
            ws.SetAttributeByID(WSProfileAttributeID.wsHasAttachment, portableWs.has_attachment);
            ws.Has_SubFolders = portableWs.has_subfolders;
            // The cached ID is URL-decoded first and then has a leading "!" removed; for example
            // "%21123" becomes "!123" and then "123".
            ws.ID = iwPortableDataModel.StripLeadingBang(System.Net.WebUtility.UrlDecode(portableWs.id));
            ws.SetAttributeByID(WSProfileAttributeID.wsInUse, portableWs.in_use);
            ws.SetAttributeByID(WSProfileAttributeID.wsIndexable, portableWs.indexable);
            ws.SetAttributeByID(WSProfileAttributeID.wsIsCheckedOut, portableWs.is_checked_out);
            ws.Is_Container_Saved_Search = portableWs.is_contained_saved_search;
            ws.Is_Content_Saved_Search = portableWs.is_content_saved_search;
            ws.SetAttributeByID(WSProfileAttributeID.wsIsExternal, portableWs.is_external);
            ws.Is_External_as_normal = portableWs.is_external_as_normal;
            ws.Is_Hidden = portableWs.is_hidden;
            ws.IsHiPaa = portableWs.is_hipaa;
            ws.IWL= portableWs.iwl;
            ws.SetAttributeByID(WSProfileAttributeID.wsLastUser, portableWs.last_user);
            ws.SetAttributeByID(WSProfileAttributeID.wsLocation, portableWs.location);
            ws.SetAttributeByID(WSProfileAttributeID.wsName, portableWs.name);
            ws.SetAttributeByID(WSProfileAttributeID.wsOperator, portableWs.@operator);
            ws.SetAttributeByID(WSProfileAttributeID.wsOwner, portableWs.owner);
            ws.SetAttributeByID(WSProfileAttributeID.wsRetainDays, portableWs.retain_days);
            ws.SetAttributeByID(WSProfileAttributeID.wsSize, portableWs.size);
            ws.SetAttributeByID(WSProfileAttributeID.wsSubType, portableWs.subtype);
            ws.SetAttributeByID(WSProfileAttributeID.wsType, portableWs.type);
            ws.SetAttributeByID(WSProfileAttributeID.wsVersion, portableWs.version);
            // Cached entries are always typed as plain workspaces, never as shortcuts.
            ws.WSType = WSTypes.wsWorkspace;
            var child = new CFilePickerPortableWorkspace(server, service, ws);
            return child;
        }

     }
}
