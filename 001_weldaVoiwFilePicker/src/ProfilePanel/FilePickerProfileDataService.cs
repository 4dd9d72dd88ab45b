/*
 * Provides one shared service that fetches the visible profile attribute IDs for documents,
 * workspaces and folders, and turns one attribute of such an object into a display view model.
 * Building a view model reads the raw value and picks the default-security or general view model
 * type. ReviseViewModel then formats the value by type, applies per-attribute caption and value
 * overrides, and joins in a description attribute where one is mapped. For folders that are not
 * workspaces, it also overlays values from the folder's document profile. Alias starts as the raw
 * value, while Value ends up as display text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using weldaVo.iwFilePicker.Common;
using weldaVo.IWInterfaces;
using weldaVo.Common.Properties;
using weldaVo.Utilities;

namespace weldaVo.iwFilePicker.ProfilePanel
{
    public class FilePickerProfileDataService : FilePickerDataServiceBase, IFilePickerProfilesDataService
    {
        private static IFilePickerProfilesDataService _instance;

        private FilePickerProfileDataService()
        { }

        /// <summary>
        /// Created on first access; because the constructor is private, this property is the only
        /// way to obtain an instance.
        /// </summary>
        public static IFilePickerProfilesDataService Instance => _instance ?? (_instance = new FilePickerProfileDataService());

        public Task<WSProfileAttributeID[]> GetDocumentVisibleAttributes(IWRestFormAgent agent, string database)
        {
            return GetVisibleAttributesAsync(agent, database, WSTypes.WSTypes_Document);
        }

        public Task<WSProfileAttributeID[]> GetWorkspaceVisibleAttributes(IWRestFormAgent agent, string database)
        {
            return GetVisibleAttributesAsync(agent, database, WSTypes.WST_WORKSPACE);
        }

        public Task<WSProfileAttributeID[]> GetFolderVisibleAttributes(IWRestFormAgent agent, string database)
        {
            return GetVisibleAttributesAsync(agent, database, WSTypes.WST_FOLDER);
        }

        /// <summary>
        /// Each agent call runs through Task.Run, so the synchronous fetch happens on a thread-pool
        /// thread; folders use the new-document field list. Any other type yields an empty array.
        /// </summary>
        private static async Task<WSProfileAttributeID[]> GetVisibleAttributesAsync(IWRestFormAgent agent, string database, WSTypes type)
        {
            switch (type)
            {
                case WSTypes.WSTypes_Document:
                    return await Task.Run(()=>agent.GetDocumentVisibleFields(database));
                case WSTypes.WST_WORKSPACE:
                    return await Task.Run(()=> agent.GetWorkspaceVisibleFields(database));
                case WSTypes.WST_FOLDER:
                    return await Task.Run(() => agent.GetNewDocumentFields(database));
            }
            return Array.Empty<WSProfileAttributeID>();
        }

        public IFilePickerProfileViewModel CreateDocumentProfileViewModel(IWDocument document, WSProfileAttributeID attributeId)
        {
            return CreateProfileViewModel(document, attributeId);
        }

        public IFilePickerProfileViewModel CreateWorkspaceProfileViewModel(IWWorkspace workspace, WSProfileAttributeID attributeId)
        {
            return CreateProfileViewModel(workspace, attributeId);
        }

        public IFilePickerProfileViewModel CreateFolderProfileViewModel(IWFolder folder, WSProfileAttributeID attributeId)
        {
            return CreateProfileViewModel(folder, attributeId);
        }

        private static IFilePickerProfileViewModel CreateProfileViewModel(IWObject wObject, WSProfileAttributeID attributeId)
        {
            var value = GetAttributeValueById(wObject, attributeId);
            IFilePickerProfileViewModel viewModel;

            // Default security gets its own view model, which carries hyperlink text and a
            // localized fallback caption; every other attribute falls back to its enum name as the
            // caption.
            if (attributeId == WSProfileAttributeID.imProfileDefaultSecurity)
            {
                viewModel = new FilePickerDefaultSecurityViewModel
                {
                    Id = attributeId,
                    Caption = GetCaptionByAttributeId(wObject, attributeId, LocalizableResources.DefaultSecurity),
                    Value = value,
                    Alias = value,
                    HyperLinkText = LocalizableResources.NATIVE_FILE_PICKER_VIEW_SECURITY_LABEL
                };
            }
            else
            {
                viewModel = new FilePickerProfileViewModel
                {
                    Id = attributeId,
                    Caption = GetCaptionByAttributeId(wObject, attributeId, attributeId.ToString()),
                    Value = value,
                    Alias = value
                };
            }

            // ReviseViewModel reformats Value; Alias is changed only by the folder-profile
            // overlay.
            ReviseViewModel(viewModel, wObject, attributeId);

            return viewModel;
        }

        /// <summary>
        /// Dispatches on the object's runtime type, and the first matching case wins, so an object
        /// implementing both IWWorkspace and IWFolder is read as a workspace. Unrecognised types
        /// give null.
        /// </summary>
        private static object GetAttributeValueById(object wObject, WSProfileAttributeID attributeId)
        {
            object result = null;

            switch (wObject)
            {
                case IWDocument iwDocument:
                    result = iwDocument.GetAttributeValueByID(attributeId);
                    break;
                case IWWorkspace iwWorkspace:
                    result = iwWorkspace.GetAttributeValueByID(attributeId);
                    break;
                case IWFolder iwFolder:
                    result = iwFolder.GetAttributeValueByID(attributeId);
                    break;
                case IWProfile iwProfile:
                    result = iwProfile.GetAttributeValueByID(attributeId);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Pairs an attribute that holds an ID with the attribute that holds its readable
        /// description; only the attributes listed here get a Description in
        /// ReviseProfileDescriptionViewModel.
        /// </summary>
        private static readonly Dictionary<WSProfileAttributeID, WSProfileAttributeID> SProfileDescriptionMapping =
            new Dictionary<WSProfileAttributeID, WSProfileAttributeID>
            {
                {WSProfileAttributeID.imProfileAuthor, WSProfileAttributeID.imProfileAuthorDescription},
                {WSProfileAttributeID.IntendedRecipientUser, WSProfileAttributeID.IntendedRecipient},
                {WSProfileAttributeID.imProfileOperator, WSProfileAttributeID.imProfileOperatorDescription},
                {WSProfileAttributeID.imProfileLastUser, WSProfileAttributeID.imProfileLastUserDescription},
                {WSProfileAttributeID.imProfileInUseBy, WSProfileAttributeID.imProfileInUseByDescription},
                {WSProfileAttributeID.imProfileType, WSProfileAttributeID.imProfileTypeDescription},
                {WSProfileAttributeID.imProfileClass, WSProfileAttributeID.imProfileClassDescription},
                {WSProfileAttributeID.imProfileSubClass, WSProfileAttributeID.imProfileSubClassDescription},
                {WSProfileAttributeID.imProfileCustom1, WSProfileAttributeID.imProfileCustom1Description},
                {WSProfileAttributeID.imProfileCustom2, WSProfileAttributeID.imProfileCustom2Description},
                {WSProfileAttributeID.imProfileCustom3, WSProfileAttributeID.imProfileCustom3Description},
                {WSProfileAttributeID.imProfileCustom4, WSProfileAttributeID.imProfileCustom4Description},
                {WSProfileAttributeID.imProfileCustom5, WSProfileAttributeID.imProfileCustom5Description},
                {WSProfileAttributeID.imProfileCustom6, WSProfileAttributeID.imProfileCustom6Description},
                {WSProfileAttributeID.imProfileCustom7, WSProfileAttributeID.imProfileCustom7Description},
                {WSProfileAttributeID.imProfileCustom8, WSProfileAttributeID.imProfileCustom8Description},
                {WSProfileAttributeID.imProfileCustom9, WSProfileAttributeID.imProfileCustom9Description},
                {WSProfileAttributeID.imProfileCustom10, WSProfileAttributeID.imProfileCustom10Description},
                {WSProfileAttributeID.imProfileCustom11, WSProfileAttributeID.imProfileCustom11Description},
                {WSProfileAttributeID.imProfileCustom12, WSProfileAttributeID.imProfileCustom12Description},
                {WSProfileAttributeID.imProfileCustom29, WSProfileAttributeID.imProfileCustom29Description},
                {WSProfileAttributeID.imProfileCustom30, WSProfileAttributeID.imProfileCustom30Description}
            };

        private static void ReviseViewModel(IFilePickerProfileViewModel viewModel, object wObject, WSProfileAttributeID attributeId)
        {
            // The raw value is kept because later cases test its type or nullness after Value has
            // been turned into a string.
            var originalValue = viewModel.Value;

            // Formats by type in the current culture. Integers get group separators and no
            // decimals, e.g. 1234567 becomes "1,234,567" under en-US. Float and double get two
            // decimals, e.g. 3.14159 becomes "3.14". Dates are converted to local time first.
            switch (originalValue)
            {
                case DateTime value:
                    viewModel.Value = value.ToLocalTime().ToString(CultureInfo.CurrentCulture);
                    break;
                case int value:
                    viewModel.Value = $"{value:N0}";
                    break;
                case long value:
                    viewModel.Value = $"{value:N0}";
                    break;
                case float value:
                    viewModel.Value = $"{value:N2}";
                    break;
                case double value:
                    viewModel.Value = $"{value:N2}";
                    break;
            }

            // The guards on originalValue mean a null raw value skips the security, checked-out
            // and create-date cases.
            switch (attributeId)
            {
                case WSProfileAttributeID.imProfileDescription when wObject is IWDocument:
                    viewModel.Caption = LocalizableResources.NATIVE_FILE_PICKER_TITLE;
                    break;
                case WSProfileAttributeID.imProfileDocNum:
                    // Runs on the already formatted text, so an int document number 1234 shows as
                    // "#1,234" under en-US.
                    viewModel.Value = $"#{viewModel.Value}";
                    break;
                case WSProfileAttributeID.WHEREUSED:
                    viewModel.Caption = LocalizableResources.IDS_LABEL_WHEREUSED;
                    viewModel.Value = LocalizableResources.NATIVE_FILE_PICKER_VIEW_LOCATIONS_LABEL;
                    break;
                case WSProfileAttributeID.imProfileDefaultSecurity when originalValue != null:
                    viewModel.Value = ToDefaultSecurityDescription(originalValue.ToString());
                    // A folder whose own setting is "inherit" shows its parent's default security
                    // instead; a missing parent value is passed on as null.
                    if (wObject is IWFolder iwFolder && originalValue.ToString() == "inherit")
                    {
                        var parentSecurity = iwFolder.GetAttributeValueByID(WSProfileAttributeID.ParentDefaultSecurity);
                        viewModel.Value = ToDefaultSecurityDescription(parentSecurity?.ToString());
                    }
                    break;
                case WSProfileAttributeID.imProfileCheckedOut when originalValue != null:
                    viewModel.Caption = LocalizableResources.NATIVE_FILE_PICKER_STATUS_LABEL;
                    viewModel.Value = LocalizableResources.AppMode_Available;
                    // Any value other than boolean true leaves the status as available; true shows
                    // the checked-out label followed by the in-use-by description.
                    if (originalValue is bool isCheckedOut && isCheckedOut)
                    {
                        viewModel.Value =
                            $"{LocalizableResources.NATIVE_FILE_PICKER_CHECKED_OUT_BY_LABEL} {GetAttributeValueById(wObject, WSProfileAttributeID.imProfileInUseByDescription)}";
                    }
                    break;
                // Matches only a long raw value, and replaces the grouped number from the first
                // switch with FileUtil's file-size text.
                case WSProfileAttributeID.imProfileSize
                    when originalValue is long value:
                    viewModel.Value = FileUtil.DeriveFileSizeString(value);
                    break;
                // For a document, the create-date row is shown as the DocLinkData attribute: its
                // caption, and its value in square brackets.
                case WSProfileAttributeID.imProfileCreateDate 
                    when originalValue != null && wObject is IWDocument iwDoc:
                    viewModel.Caption = GetCaptionByAttributeId(iwDoc, WSProfileAttributeID.DocLinkData, string.Empty);
                    viewModel.Value = $"[{iwDoc.GetAttributeValueByID(WSProfileAttributeID.DocLinkData)}]";
                    break;
                case WSProfileAttributeID.FolderEmail 
                    when wObject is IWFolder:
                    viewModel.Caption = LocalizableResources.LABEL_EMAIL;
                    // The tooltip carries the same address text as Value.
                    viewModel.ToolTips = viewModel.Value?.ToString();
                    break;
            }

            // Runs after the overrides above, so the formatters receive Value as those overrides
            // left it.
            ReviseProfileDescriptionViewModel(viewModel, wObject, attributeId);

            // Workspaces are excluded even if they also implement IWFolder; only other folders
            // take values from their document profile.
            if (wObject is IWFolder folder && !(wObject is IWWorkspace))
            {
                ReviseFolderDocumentProfileViewModel(viewModel, folder.DocumentProfile, attributeId);
            }
        }

        /// <summary>
        /// Overlays the folder's document-profile value: a non-null profile value replaces both
        /// Alias and Value, while null keeps what the folder produced. Only DateTime and long
        /// profile values are reformatted here, so an int or double from the profile stays as its
        /// raw object. The description step then runs against the profile, replacing any
        /// Description taken from the folder.
        /// </summary>
        private static void ReviseFolderDocumentProfileViewModel(IFilePickerProfileViewModel viewModel, IWProfile wProfile, WSProfileAttributeID attributeId)
        {
            var value = wProfile.GetAttributeValueByID(attributeId);
            viewModel.Alias = value ?? viewModel.Alias;
            viewModel.Value = value ?? viewModel.Value;

            switch (value)
            {
                case DateTime dateValue:
                    viewModel.Value = dateValue.ToLocalTime().ToString(CultureInfo.CurrentCulture);
                    break;
                case long intValue:
                    viewModel.Value = $"{intValue:N0}";
                    break;
            }

            ReviseProfileDescriptionViewModel(viewModel, wProfile, attributeId);
        }

        /// <summary>
        /// Looks up the description attribute paired with attributeId, stores it as Description and
        /// combines it with Value. Attributes absent from the mapping are left unchanged.
        /// </summary>
        private static void ReviseProfileDescriptionViewModel(IFilePickerProfileViewModel viewModel, object wObject, WSProfileAttributeID attributeId)
        {
            if (!SProfileDescriptionMapping.TryGetValue(attributeId, out var descriptionId))
            {
                return;
            }

            var description = GetAttributeValueById(wObject, descriptionId);
            viewModel.Description = description?.ToString();

            // Description has already been set to null here; with no value either, there is
            // nothing to combine.
            if (viewModel.Value == null && viewModel.Description == null)
            {
                return;
            }

            // User-type attributes combine the user ID and full name through FormatUserIdFullName,
            // and the rest go through FormatAliasDescription. A null Value or Description reaches
            // them as an empty string.
            switch (attributeId)
            {
                case WSProfileAttributeID.imProfileAuthor:
                case WSProfileAttributeID.IntendedRecipientUser:
                case WSProfileAttributeID.imProfileOperator:
                case WSProfileAttributeID.imProfileLastUser:
                case WSProfileAttributeID.imProfileInUseBy:
                    viewModel.Value = FormatUserIdFullName($"{viewModel.Value}", viewModel.Description ?? "");
                    break;
                default:
                    viewModel.Value = FormatAliasDescription($"{viewModel.Value}", viewModel.Description ?? "");
                    break;
            }
        }
    }
}
