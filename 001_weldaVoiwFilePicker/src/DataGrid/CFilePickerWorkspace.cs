/*
 * Wraps one workspace, or a workspace shortcut, as a file picker container. It exposes the
 * workspace's profile fields through a wrapper object and lists its children from the server. The
 * constructor chooses the wrapper by runtime type. For a shortcut, the same wrapper fills both the
 * shortcut and workspace fields, so GetChildren can tell the two cases apart and resolve the
 * shortcut to its target. Each assignment to WObject recomputes NonShortCutName. Convert builds
 * the portable variant by copying each field of a portable workspace record onto a new WWorkspace
 * profile.
 */
using weldaVo.IWInterfaces;
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.DataService;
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
    public class CFilePickerWorkspace : CFilePickerContainer, IFilePickerWorkSpace
    {

        /// <summary>
        /// Used to build wrappers in the constructor and to reach the workspace agent in
        /// GetChildren.
        /// </summary>
        protected readonly IWWeldaVoServer _serverInstance;
        /// <summary>
        /// Holds the wrapper. For a shortcut this is the same object as _oWSShortcut, so the
        /// profile properties read through it in both cases.
        /// </summary>
        private readonly IWWorkspace _oWs ;
        /// <summary>
        /// Null unless the wrapped object is a shortcut. ImageKey and GetChildren branch on this.
        /// </summary>
        private readonly IWWorkspaceShortcut _oWSShortcut;
        public CFilePickerWorkspace(IWWeldaVoServer serverInstance, IWObject oWObject)
        {
            _serverInstance = serverInstance;
            // Throws ArgumentNullException for a null object. Otherwise it first stores the raw
            // object, and a branch below then replaces it with the wrapper, running the WObject
            // setter each time.
            WObject = oWObject ?? throw new ArgumentNullException(nameof(oWObject));
            //Handle workspace folder shortcut Object
            if (oWObject is IWWorkspaceShortcut ws)
            {
                _oWSShortcut = new WWorkspaceShortcutWrapper(ws, _serverInstance);
                // This assignment compiles only because IWWorkspaceShortcut is also an
                // IWWorkspace. That also means the shortcut check has to come before any plain
                // workspace check.
                _oWs = _oWSShortcut;
                WObject = _oWSShortcut;
                IsShortCut = true;
            }
            else
            {
                // The as cast gives null for an object that is not an IWWorkspace, so the wrapper
                // is then built around null.
                _oWs = new WWorkspaceWrapper(oWObject as IWWorkspace, _serverInstance);
                WObject = _oWs;
            }
        }
        public string ID { get { return _oWs.ID; } set { } }
        /// <summary>
        /// Client and Matter map to the Custom1 and Custom2 profile fields. Like the other
        /// properties here, their setters discard the value.
        /// </summary>
        public string Client { get { return _oWs.Custom1; } set { } }
        public string Matter { get { return _oWs.Custom2; } set { } }
        public override string Name { get { return _oWs.Name; } set { } }
        /// <summary>
        /// The icon depends only on whether a shortcut was wrapped, not on the object's profile.
        /// </summary>
        public override string ImageKey { get { return _oWSShortcut == null ? "imWorkspace" : "imWorkspaceShortcut"; } set { } }
        public override string Author { get { return _oWs.Author; } set { } }
        public override string Description {
            get
            {
                var descriptionText = "";
                try
                {
                    // Any exception reading the description leaves the empty string, so bindings
                    // get "" instead of an error.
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
        /// <summary>
        /// Keeps NonShortCutName in step with the object. A null or an object that is neither a
        /// shortcut nor a workspace gives an empty string, and either kind of workspace gives its
        /// Name.
        /// </summary>
        public override IWObject WObject {
            get
            {
                return base.WObject;
            }
            set
            {
                base.WObject = value;
                if (value == null)
                {
                    NonShortCutName = string.Empty;
                    return;
                }

                // Checked before IWWorkspace, because a shortcut also satisfies that test.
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
                // A shortcut lists the children of the workspace it points to, in that workspace's database, not its own.
                var id = _oWSShortcut != null ? _oWSShortcut.TargetID : _oWs?.ID;
                // A plain workspace uses the database of the wrapped object. The limit and
                // overflow work as in the other picker containers.
                var children = wsAgent.GetWorkspaceChildren(_oWSShortcut != null ? _oWSShortcut.TargetDatabase : WObject.Database, id, Limit, out var overflow);
                Overflow = overflow;
                _listItems = FilePickerContainerCommon.GetFolderListItems(children, _serverInstance);
            }
            catch (Exception ex)
            {
                // Failures only go to the console, and _listItems keeps its earlier contents.
                Console.WriteLine(ex);
            }
        }
        /// <summary>
        /// The column set is fixed, so a workspace's children always show an icon, a name and an
        /// author column, whatever is configured.
        /// </summary>
        public override IFilePickerGridColumn[] GetColumns() {
            return new List<IFilePickerGridColumn>{ 
                new CFilePickerGridColumn("ImageKey", "ImageKey", DataGridColumnType.Image) ,
                new CFilePickerGridColumn(LocalizableResources.NATIVE_FILE_PICKER_NAMELABEL, "name", DataGridColumnType.Text),
                new CFilePickerGridColumn(LocalizableResources.NATIVE_FILE_PICKER_AUTHOR_LABEL, "author", DataGridColumnType.Text),
            }.ToArray();
        }

        /// <summary>
        /// Each portable field is set as a profile attribute by its ID. The few that have their own
        /// properties (subfolders, saved-search flags, hidden, HIPAA and the rest) are set
        /// directly. The result always has type WST_WORKSPACE.
        /// </summary>
        public static IFilePickerWorkSpace Convert(IWWeldaVoServer server, iwPortableCache service, iwPortableWorkspace portableWs) {
            var ws = new WWorkspace();
            ws.SetAttributeByID(WSProfileAttributeID.imProfileAccessTime, portableWs.activity_date);
            ws.SetAttributeByID(WSProfileAttributeID.imProfileAuthor, portableWs.author);
            ws.SetAttributeByID(WSProfileAttributeID.imProfileClass, portableWs.@class);
            ws.SetAttributeByID(WSProfileAttributeID.imProfileCreateDate, portableWs.create_date);
            ws.SetAttributeByID(WSProfileAttributeID.imProfileCustom1, portableWs.custom1);
            ws.SetAttributeByID(WSProfileAttributeID.imProfileCustom2, portableWs.custom2);
            ws.SetAttributeByID(WSProfileAttributeID.imProfileDatabase, portableWs.database);
            ws.SetAttributeByID(WSProfileAttributeID.imProfileDefaultSecurity, portableWs.default_security);
            ws.SetAttributeByID(WSProfileAttributeID.imProfileDescription, portableWs.description);
            ws.SetAttributeByID(WSProfileAttributeID.imProfileDocNum, portableWs.document_number);
            ws.SetAttributeByID(WSProfileAttributeID.imProfileEditDate, portableWs.edit_date);
            ws.SetAttributeByID(WSProfileAttributeID.imProfileEditProfileTime, portableWs.edit_profile_date);
            ws.SetAttributeByID(WSProfileAttributeID.imProfileFileCreateDate, portableWs.file_create_date);
            ws.SetAttributeByID(WSProfileAttributeID.imProfileFileEditDate, portableWs.file_edit_date);
            ws.SetAttributeByID(WSProfileAttributeID.imProfileHasAttachment, portableWs.has_attachment);
            ws.Has_SubFolders = portableWs.has_subfolders;
            // The ID is URL-decoded before StripLeadingBang runs, so that call sees the decoded
            // text.
            ws.ID = iwPortableDataModel.StripLeadingBang(System.Net.WebUtility.UrlDecode(portableWs.id));
            ws.SetAttributeByID(WSProfileAttributeID.imProfileInUse, portableWs.in_use);
            ws.SetAttributeByID(WSProfileAttributeID.wsIndexable, portableWs.indexable);
            ws.SetAttributeByID(WSProfileAttributeID.imProfileCheckedOut, portableWs.is_checked_out);
            ws.Is_Container_Saved_Search = portableWs.is_contained_saved_search;
            ws.Is_Content_Saved_Search = portableWs.is_content_saved_search;
            ws.SetAttributeByID(WSProfileAttributeID.imProfileIsExternal, portableWs.is_external);
            ws.Is_External_as_normal = portableWs.is_external_as_normal;
            ws.Is_Hidden = portableWs.is_hidden;
            ws.IsHiPaa = portableWs.is_hipaa;
            ws.IWL= portableWs.iwl;
            ws.SetAttributeByID(WSProfileAttributeID.imProfileLastUser, portableWs.last_user);
            ws.SetAttributeByID(WSProfileAttributeID.imProfileLocation, portableWs.location);
            ws.SetAttributeByID(WSProfileAttributeID.imProfileName, portableWs.name);
            ws.SetAttributeByID(WSProfileAttributeID.imProfileOperator, portableWs.@operator);
            ws.SetAttributeByID(WSProfileAttributeID.imProfileOwner, portableWs.owner);
            ws.SetAttributeByID(WSProfileAttributeID.imProfileRetainDays, portableWs.retain_days);
            ws.SetAttributeByID(WSProfileAttributeID.imProfileSize, portableWs.size);
            ws.SetAttributeByID(WSProfileAttributeID.imProfileSubType, portableWs.subtype);
            ws.SetAttributeByID(WSProfileAttributeID.imProfileType, portableWs.type);
            ws.SetAttributeByID(WSProfileAttributeID.imProfileVersion, portableWs.version);
            ws.WSType = WSTypes.WST_WORKSPACE;
            // The server and the portable cache are passed on for the new container to use.
            return new CFilePickerPortableWorkspace(server, service, ws);
        }

     }
}
