/*
 * Fills a profile panel view with read-only controls describing the selected object.
 * ViewProfiles(IWObject) picks an overload by the object's runtime type. Documents, workspaces and
 * folders load a field list, which is cached per presenter until the server display name changes.
 * The overload then trims or pads that list and hands it to CreateProfileControls, which clears
 * the view and adds one control and one view model per field. Clients get two fixed controls
 * instead. CurrentObject is updated after each call, so choosing an object with the same ID again
 * leaves the panel as it is.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using weldaVo.Common.Properties;
using weldaVo.IWInterfaces;
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.Common.AccessMessage;
using weldaVo.iwObjects;

namespace weldaVo.iwFilePicker.ProfilePanel
{
    public class FilePickerProfilesPresenter : IFilePickerProfilesPresenter
    {
        private readonly IFilePickerProfilesView _view;
        private readonly IFilePickerProfilesDataService _service;

        /// <summary>
        /// Cached field lists, one per object kind. Null means not loaded yet;
        /// ViewProfiles(IWObject) resets all three to null when the server changes, so the next
        /// view reads them again.
        /// </summary>
        private WSProfileAttributeID[] _documentFields;
        private WSProfileAttributeID[] _workspaceFields;
        private WSProfileAttributeID[] _folderFields;

        private FilePickerProfilesPresenter(IFilePickerProfilesView view, IFilePickerProfilesDataService service)
        {
            // Both dependencies are checked once here, so the other methods use them without null
            // checks.
            _view = view ?? throw new ArgumentNullException(nameof(view));
            _service = service ?? throw new ArgumentNullException(nameof(service));
        }

        /// <summary>
        /// The constructor is private, so code outside the class gets instances through this
        /// settable factory, and replacing it changes what every later call returns.
        /// </summary>
        public static Func<IFilePickerProfilesView, IFilePickerProfilesDataService, IFilePickerProfilesPresenter>
            CreateInstance { get; set; } = (view, profile) => new FilePickerProfilesPresenter(view, profile);

        public IWObject CurrentObject { get; set; }

        public bool OfflineMode { get; set; }

        public async Task ViewProfiles(IWObject iWObject, CancellationToken token)
        {
            // With no server, the caches are kept. With no CurrentObject, string.Compare against
            // null is non-zero for a non-null name, so the caches are cleared.
            if (iWObject.Server != null)
            {
                if (string.Compare(iWObject.Server.Display_name, CurrentObject?.Server?.Display_name,
                        StringComparison.OrdinalIgnoreCase) != 0)
                {
                    // Force reload if different server is set
                    _documentFields = null;
                    _folderFields = null;
                    _workspaceFields = null;
                }
            }

            switch (iWObject)
            {
                case IWDocument document:
                    await ViewProfiles(document, token);
                    break;
                case IWWorkspace workspace:
                    await ViewProfiles(workspace, token);
                    break;
                case IWFolder folder:
                    await ViewProfiles(folder, token);
                    break;
                case IWClient client:
                    ViewProfiles(client);
                    break;
                default:
                    break;
            }

            // Assigned only after the overload has run, because each overload compares against the
            // previous object's ID. It is also set for unhandled types and after early returns or
            // cancellation.
            CurrentObject = iWObject;
        }

        private async Task ViewProfiles(IWDocument document, CancellationToken token)
        {
            // don't need to re-render profile section if selected object is same as current
            if (document.ID == CurrentObject?.ID)
            {
                return;
            }

            // The read runs on the thread pool. The token only stops the task from starting; it
            // cannot stop a read that is already running.
            _documentFields = _documentFields ?? await Task.Run(() =>
                    FilePickerDataServiceBase.ReadInfoPanelView(document.Server.Display_name, "Documents"), token);

            // GetDocumentProfileFields returns a new list, so the Remove calls below never change
            // the cached array.
            var profileFields = GetDocumentProfileFields(_documentFields);
            // A document that is not checked out hides the checkout path. A checked-out document
            // with no stored location fetches checkout info and writes both path and location onto
            // the document, so its view model can show them.
            if (!document.IsCheckedOut)
            {
                profileFields.Remove(WSProfileAttributeID.imProfileCheckoutPath);
            }
            else if (string.IsNullOrEmpty(document.checkout_location)) // no location help.
            {
                var checkoutInfo = await Task.Run(() =>
                    document.Server.RestAgency.DocumentAgent.GetDocumentCheckoutInfo(new WDocument
                    {
                        Database = document.Database,
                        ID = document.ID
                    }), token);

                document.SetAttributeByID(WSProfileAttributeID.imProfileCheckoutPath, checkoutInfo?.checkout_path);
                document.SetAttributeByID(WSProfileAttributeID.imProfileCheckoutLocation, checkoutInfo?.checkout_location);
            }

            // GetDocumentProfileFields always adds Document_Location, so offline mode is what
            // takes it away.
            if (OfflineMode) // don't show location when offline
            {
                profileFields.Remove(WSProfileAttributeID.Document_Location);
            }

            CreateProfileControls(document, profileFields, _service, token);
        }

        private async Task ViewProfiles(IWWorkspace workspace, CancellationToken token)
        {
            // don't need to re-render profile section if selected object is same as current
            if (workspace.ID == CurrentObject?.ID)
            {
                return;
            }

            _workspaceFields = _workspaceFields ?? await Task.Run(
                () => FilePickerDataServiceBase.ReadInfoPanelView(workspace.Server.Display_name, "Workspaces"), token);

            // Checked after loading, so a cancelled call still leaves the cache filled for the
            // next call.
            if (token.IsCancellationRequested)
            {
                return;
            }

            var workspaceFields = _workspaceFields;
            // Copied so the inserts below do not change the cached array.
            var fields = new System.Collections.Generic.List<WSProfileAttributeID>(workspaceFields);

            // adding security attribute if not already present
            if (!fields.Contains(WSProfileAttributeID.imProfileDefaultSecurity))
            {
                // When Location is missing, FindIndex returns -1 and security goes to index 0. For
                // [Name, Location, Owner] the result is [Name, Location, DefaultSecurity, Owner].
                var index = fields.FindIndex(x => x == WSProfileAttributeID.imProfileLocation);
                fields.Insert(index + 1, WSProfileAttributeID.imProfileDefaultSecurity);
                workspaceFields = fields.ToArray();
            }

            // adding name if not already present
            if (!workspaceFields.Contains(WSProfileAttributeID.imProfileName))
            {
                fields.Insert(0, WSProfileAttributeID.imProfileName);
            }

            // Remove does nothing for an attribute that is absent.
            if (OfflineMode) // don't show location/security when offline
            {
                fields.Remove(WSProfileAttributeID.imProfileDefaultSecurity);
                fields.Remove(WSProfileAttributeID.Document_Location);
            }

            CreateProfileControls(workspace, fields, _service, token);
        }

        private async Task ViewProfiles(IWFolder folder, CancellationToken token)
        {
            // don't need to re-render profile section if selected object is same as current
            if (folder.ID == CurrentObject?.ID)
            {
                return;
            }

            _folderFields = _folderFields ?? await _service.GetFolderVisibleAttributes(
                folder.Server.RestAgency.FormAgent, folder.Database);

            // Each missing attribute is put at a fixed index from 0 to 5, in this order. If all
            // six are missing, the list starts Name, ParentId, Description, Security, Location,
            // Visible. Before step i, each earlier attribute is present, so Count is at least i
            // and Insert cannot go out of range. For a cache of [Description, X] the result is
            // [Name, ParentId, Description, Security, Location, Visible, X].
            var fields = new System.Collections.Generic.List<WSProfileAttributeID>(_folderFields);
            if (!fields.Contains(WSProfileAttributeID.imProfileName))
            {
                fields.Insert(0, WSProfileAttributeID.imProfileName);
            }

            if (!fields.Contains(WSProfileAttributeID.FOLDER_PARENT_ID))
            {
                fields.Insert(1, WSProfileAttributeID.FOLDER_PARENT_ID);
            }

            if (!fields.Contains(WSProfileAttributeID.imProfileDescription))
            {
                fields.Insert(2, WSProfileAttributeID.imProfileDescription);
            }

            if (!fields.Contains(WSProfileAttributeID.imProfileDefaultSecurity))
            {
                fields.Insert(3, WSProfileAttributeID.imProfileDefaultSecurity);
            }

            if (!fields.Contains(WSProfileAttributeID.Document_Location))
            {
                fields.Insert(4, WSProfileAttributeID.Document_Location);
            }

            if (!fields.Contains(WSProfileAttributeID.PROFILE_VISIBLE))
            {
                fields.Insert(5, WSProfileAttributeID.PROFILE_VISIBLE);
            }

            CreateProfileControls(folder, fields, _service, token);
        }

        private void ViewProfiles(IWClient client)
        {
            // don't need to re-render profile section if selected object is same as current
            if (client.ID == CurrentObject?.ID)
            {
                return;
            }
            // Clients skip CreateProfileControls. The view is cleared and rebuilt with a
            // description control and an ID control captioned with the literal "ID".
            _view.Clear();

            IFilePickerCtrl description = CreateProfileCtrl(WSProfileAttributeID.imProfileDescription);
            description.DataContext = new FilePickerProfileViewModel
            {
                Id = WSProfileAttributeID.imProfileDescription,
                Caption = LocalizableResources.DESCRIPTION,
                Value = client.Description
            };
            _view.Add(description);

            IFilePickerCtrl clientId = CreateProfileCtrl(WSProfileAttributeID.CLIENT_ID);
            clientId.DataContext = new FilePickerProfileViewModel
            {
                Id = WSProfileAttributeID.CLIENT_ID,
                Caption = "ID",
                Value = client.ID
            };
            _view.Add(clientId);
        }

        private void DisplayAccessUnavailableMessage()
        {
            if (_view == null) { return; } // be defensive when view is not available.

            // This runs right after CreateProfileControls has cleared the view, so the message is
            // the panel's only content.
            var accessUnavailable = new AccessUnavailableMessage
            {
                TitleText = LocalizableResources.NFP_LOCATION_NOT_AVAILABLE_INFO_NOT_AVAL_TEXT
            };

            _view.Add(accessUnavailable);
        }

        private void CreateProfileControls(IWObject wObject, System.Collections.Generic.List<WSProfileAttributeID> fields,
         IFilePickerProfilesDataService service, CancellationToken token)
        {
            // Clearing first means no control from the previous selection remains, even when a
            // shortcut fails to resolve below.
            _view.Clear();

            var targetWObject = wObject;

            // The field list comes from the shortcut's own type, but the values are read from the
            // resolved target. The shortcut's name control and the target header appear above the
            // target's fields.
            if (FilePickerDataServiceBase.IsShortcut(wObject))
            {
                targetWObject = FilePickerDataServiceBase.ResolveShortcut(wObject);

                if (targetWObject == null)
                {
                    DisplayAccessUnavailableMessage();
                    return;
                }

                CreateShortcutControl(wObject, service);

                CreateTargetHeaderControl();
            }
            
            foreach (var field in fields)
            {
                // Checked once per field. Stopping here leaves the controls added so far in the
                // view.
                if (token.IsCancellationRequested)
                {
                    return;
                }

                // "PROFILE_VISIBLE" is not displayed for client and personal/dedicated workspace
                if (field == WSProfileAttributeID.PROFILE_VISIBLE && targetWObject is IWFolder folder && folder.WSType == WSTypes.WST_Client)
                {
                    continue;
                }

                // The control is added before its view model is built. If the view model is null,
                // the control stays with no DataContext set here.
                var ctrl = CreateProfileCtrl(field);
                _view.Add(ctrl);

                // specifically, handle for private subfolders
                if (field == WSProfileAttributeID.PROFILE_VISIBLE && targetWObject is IWFolder privateSubfolder && privateSubfolder.WSType == WSTypes.WS_TYPE_PRIVATE_FOLDER)
                {
                    var privateSubfolderTitleID = ControlFactory.CreateTitleControl(LocalizableResources.NATIVE_FILE_PICKER_DEFAULT_DOC_PROFILE_LABEL);
                    _view.Add(privateSubfolderTitleID);
                }

                var profileViewModel = CreateProfileViewModel(targetWObject, field, service);

                if (profileViewModel == null)
                {
                    continue;
                }

                // Every view model is disabled, which keeps the panel display-only.
                profileViewModel.Enabled = false;

                ctrl.DataContext = profileViewModel;
            }
        }

        private void CreateTargetHeaderControl()
        {
            var titleCtrl = ControlFactory.CreateTitleControl(LocalizableResources.NATIVE_FILE_PICKER_TARGET_PROPERTIES_LABEL);
            _view.Add(titleCtrl);
        }

        private void CreateShortcutControl(IWObject wObject, IFilePickerProfilesDataService service)
        {
            var ctrl = CreateProfileCtrl(WSProfileAttributeID.imProfileName);
            _view.Add(ctrl);

            // A document shortcut shows its description, and any other shortcut shows its name.
            // Both appear under the shortcut-name caption in a Static control.
            var profileViewModel = CreateProfileViewModel(wObject, wObject is IWDocument ? WSProfileAttributeID.imProfileDescription : WSProfileAttributeID.imProfileName, service);
            if (profileViewModel == null)
            {
                return;
            }

            profileViewModel.Enabled = false;
            profileViewModel.Caption = LocalizableResources.NATIVE_FILE_PICKER_SHORTCUT_NAME_LABEL;

            ctrl.DataContext = profileViewModel;
        }

        /// <summary>
        /// Removes seven IDs and puts six back at the front in reverse order. The list then starts
        /// Description, DOC_ID, DocNum, Version, Type, EditDate, followed by the other fields in
        /// their original order. imProfileName is dropped and not added back. Remove takes out only
        /// the first copy of a duplicate. For [Name, Author, Location] the result is [Description,
        /// DOC_ID, DocNum, Version, Type, EditDate, Author, Location, DefaultSecurity,
        /// Document_Location].
        /// </summary>
        private static System.Collections.Generic.List<WSProfileAttributeID> GetDocumentProfileFields(
            System.Collections.Generic.IEnumerable<WSProfileAttributeID> fields)
        {
            var profileFields = new System.Collections.Generic.List<WSProfileAttributeID>(fields);
            
            profileFields.Remove(WSProfileAttributeID.DOC_ID);
            profileFields.Remove(WSProfileAttributeID.imProfileDocNum);
            profileFields.Remove(WSProfileAttributeID.imProfileVersion);
            profileFields.Remove(WSProfileAttributeID.imProfileDescription);
            profileFields.Remove(WSProfileAttributeID.imProfileName);
            profileFields.Remove(WSProfileAttributeID.imProfileType);
            profileFields.Remove(WSProfileAttributeID.imProfileEditDate);

            profileFields.Insert(0, WSProfileAttributeID.imProfileEditDate);
            profileFields.Insert(0, WSProfileAttributeID.imProfileType);
            profileFields.Insert(0, WSProfileAttributeID.imProfileVersion);
            profileFields.Insert(0, WSProfileAttributeID.imProfileDocNum);
            profileFields.Insert(0, WSProfileAttributeID.DOC_ID);
            profileFields.Insert(0, WSProfileAttributeID.imProfileDescription);

            if (!profileFields.Contains(WSProfileAttributeID.imProfileDefaultSecurity))
            {
                var index = profileFields.FindIndex(x => x == WSProfileAttributeID.imProfileLocation);
                // EditDate was inserted above, so this fallback always finds an index.
                if (index == -1)
                {
                    // location is not available.
                    index = profileFields.FindIndex(x => x == WSProfileAttributeID.imProfileEditDate);
                }

                profileFields.Insert(index + 1, WSProfileAttributeID.imProfileDefaultSecurity);
            }

            if (!profileFields.Contains(WSProfileAttributeID.Document_Location))
            {
                // Security is always present by this point, so Document_Location lands directly
                // after it.
                var index = profileFields.FindIndex(x => x == WSProfileAttributeID.imProfileDefaultSecurity);
                profileFields.Insert(index + 1, WSProfileAttributeID.Document_Location);
            }

            return profileFields;
        }

        /// <summary>
        /// Location and security get their own control types, and the six flag attributes get
        /// Boolean controls. Every other attribute, including unknown ones, gets a Static control.
        /// </summary>
        private static IFilePickerCtrl CreateProfileCtrl(WSProfileAttributeID attrId)
        {
            switch (attrId)
            {
                case WSProfileAttributeID.Document_Location:
                    return ControlFactory.CreateControl(ProfileControlType.Location);

                case WSProfileAttributeID.imProfileDefaultSecurity:
                    return ControlFactory.CreateControl(ProfileControlType.Security);

                case WSProfileAttributeID.DOC_CHECKED_OUT_STATUS:
                case WSProfileAttributeID.VERSION_PRIVATE:
                case WSProfileAttributeID.CLIENT_DEFAULT:
                case WSProfileAttributeID.CLIENT_RESTRICTED:
                case WSProfileAttributeID.IS_HIDDEN:
                case WSProfileAttributeID.imProfileCustom30:
                    return ControlFactory.CreateControl(ProfileControlType.Boolean);

                default:
                    return ControlFactory.CreateControl(ProfileControlType.Static);
            }
        }

        /// <summary>
        /// Any other type, such as a client, gets null, and the callers skip null.
        /// </summary>
        private static IFilePickerProfileViewModel CreateProfileViewModel(IWObject wObject, WSProfileAttributeID attributeId, IFilePickerProfilesDataService service)
        {
            switch (wObject)
            {
                case IWDocument document:
                    return service.CreateDocumentProfileViewModel(document, attributeId);
                case IWWorkspace workspace:
                    return service.CreateWorkspaceProfileViewModel(workspace, attributeId);
                case IWFolder folder:
                    return service.CreateFolderProfileViewModel(folder, attributeId);

                default:
                    return null;
            }
        }
    }
}
