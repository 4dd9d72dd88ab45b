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
    /// <summary>
    /// Singleton that reads profile fields and turns them into display view models.
    /// </summary>
    public class FilePickerProfileDataService : FilePickerDataServiceBase, IFilePickerProfilesDataService
    {
        private static IFilePickerProfilesDataService _instance;

        private FilePickerProfileDataService()
        { }

        /// <summary>
        /// Created on first access.
        /// </summary>
        public static IFilePickerProfilesDataService Instance => _instance ?? (_instance = new FilePickerProfileDataService());

        public Task<WSProfileAttributeID[]> GetDocumentVisibleAttributes(IWRestFormAgent agent, string database)
        {
            return GetVisibleAttributesAsync(agent, database, WSTypes.DOCUMENT);
        }

        public Task<WSProfileAttributeID[]> GetWorkspaceVisibleAttributes(IWRestFormAgent agent, string database)
        {
            return GetVisibleAttributesAsync(agent, database, WSTypes.WORKSPACE);
        }

        public Task<WSProfileAttributeID[]> GetFolderVisibleAttributes(IWRestFormAgent agent, string database)
        {
            return GetVisibleAttributesAsync(agent, database, WSTypes.FOLDER);
        }

        /// <summary>
        /// Agent calls run on the thread pool so the caller is not blocked. Folders use the
        /// new-document field list. Any other type gives an empty array.
        /// </summary>
        private static async Task<WSProfileAttributeID[]> GetVisibleAttributesAsync(IWRestFormAgent agent, string database, WSTypes type)
        {
            switch (type)
            {
                case WSTypes.DOCUMENT:
                    return await Task.Run(()=>agent.GetDocumentVisibleFields(database));
                case WSTypes.WORKSPACE:
                    return await Task.Run(()=> agent.GetWorkspaceVisibleFields(database));
                case WSTypes.FOLDER:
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

        /// <summary>
        /// Value and Alias both start as the raw value. ReviseViewModel then rewrites Value for
        /// display, and Alias keeps the raw value unless a folder's document profile replaces it.
        /// The caption falls back to the enum name.
        /// </summary>
        private static IFilePickerProfileViewModel CreateProfileViewModel(IWObject wObject, WSProfileAttributeID attributeId)
        {
            var value = GetAttributeValueById(wObject, attributeId);
            IFilePickerProfileViewModel viewModel;

            if (attributeId == WSProfileAttributeID.DefaultSecurity)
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

            ReviseViewModel(viewModel, wObject, attributeId);

            return viewModel;
        }

        /// <summary>
        /// IWWorkspace is tested before IWFolder, so an object that is both uses the workspace
        /// lookup. Any other object gives null.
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
        /// Maps an ID-valued field to the field that holds its readable description, so the two can
        /// be shown together.
        /// </summary>
        private static readonly Dictionary<WSProfileAttributeID, WSProfileAttributeID> SProfileDescriptionMapping =
            new Dictionary<WSProfileAttributeID, WSProfileAttributeID>
            {
                {WSProfileAttributeID.Author, WSProfileAttributeID.AuthorDescription},
                {WSProfileAttributeID.IntendedRecipientUser, WSProfileAttributeID.IntendedRecipient},
                {WSProfileAttributeID.Operator, WSProfileAttributeID.OperatorDescription},
                {WSProfileAttributeID.LastUser, WSProfileAttributeID.LastUserDescription},
                {WSProfileAttributeID.InUseBy, WSProfileAttributeID.InUseByDescription},
                {WSProfileAttributeID.Type, WSProfileAttributeID.TypeDescription},
                {WSProfileAttributeID.Class, WSProfileAttributeID.ClassDescription},
                {WSProfileAttributeID.SubClass, WSProfileAttributeID.SubClassDescription},
                {WSProfileAttributeID.DocAttribute1, WSProfileAttributeID.DocAttribute1Name},
                {WSProfileAttributeID.DocAttribute2, WSProfileAttributeID.DocAttribute2Name},
                {WSProfileAttributeID.DocAttribute3, WSProfileAttributeID.DocAttribute3Name},
                {WSProfileAttributeID.DocAttribute4, WSProfileAttributeID.DocAttribute4Name},
                {WSProfileAttributeID.DocAttribute5, WSProfileAttributeID.DocAttribute5Name},
                {WSProfileAttributeID.DocAttribute6, WSProfileAttributeID.DocAttribute6Name},
                {WSProfileAttributeID.DocAttribute7, WSProfileAttributeID.DocAttribute7Name},
                {WSProfileAttributeID.DocAttribute8, WSProfileAttributeID.DocAttribute8Name},
                {WSProfileAttributeID.DocAttribute9, WSProfileAttributeID.DocAttribute9Name},
                {WSProfileAttributeID.DocAttribute10, WSProfileAttributeID.DocAttribute10Name},
                {WSProfileAttributeID.DocAttribute11, WSProfileAttributeID.DocAttribute11Name},
                {WSProfileAttributeID.DocAttribute12, WSProfileAttributeID.DocAttribute12Name},
                {WSProfileAttributeID.DocAttribute13, WSProfileAttributeID.DocAttribute13Name},
                {WSProfileAttributeID.DocAttribute14, WSProfileAttributeID.DocAttribute14Name}
            };

        private static void ReviseViewModel(IFilePickerProfileViewModel viewModel, object wObject, WSProfileAttributeID attributeId)
        {
            // The raw value is kept for the attribute checks below, because Value may already be
            // formatted text. Under en-US, int 1234567 becomes "1,234,567" and double 3.14159
            // becomes "3.14".
            var originalValue = viewModel.Value;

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

            switch (attributeId)
            {
                case WSProfileAttributeID.Description when wObject is IWDocument:
                    viewModel.Caption = LocalizableResources.NATIVE_FILE_PICKER_TITLE;
                    break;
                // Applied after numeric formatting, so 1234 shows as "#1,234" under en-US.
                case WSProfileAttributeID.DocNumber:
                    viewModel.Value = $"#{viewModel.Value}";
                    break;
                case WSProfileAttributeID.WHEREUSED:
                    viewModel.Caption = LocalizableResources.IDS_LABEL_WHEREUSED;
                    viewModel.Value = LocalizableResources.NATIVE_FILE_PICKER_VIEW_LOCATIONS_LABEL;
                    break;
                // A folder set to "inherit" shows its parent's default security instead.
                case WSProfileAttributeID.DefaultSecurity when originalValue != null:
                    viewModel.Value = ToDefaultSecurityDescription(originalValue.ToString());
                    if (wObject is IWFolder iwFolder && originalValue.ToString() == "inherit")
                    {
                        var parentSecurity = iwFolder.GetAttributeValueByID(WSProfileAttributeID.ParentDefaultSecurity);
                        viewModel.Value = ToDefaultSecurityDescription(parentSecurity?.ToString());
                    }
                    break;
                // Any non-null status shows as available. Only a true bool shows the checked-out
                // text with the user's description.
                case WSProfileAttributeID.CheckoutStatus when originalValue != null:
                    viewModel.Caption = LocalizableResources.NATIVE_FILE_PICKER_STATUS_LABEL;
                    viewModel.Value = LocalizableResources.AppMode_Available;
                    if (originalValue is bool isCheckedOut && isCheckedOut)
                    {
                        viewModel.Value =
                            $"{LocalizableResources.NATIVE_FILE_PICKER_CHECKED_OUT_BY_LABEL} {GetAttributeValueById(wObject, WSProfileAttributeID.InUseByDescription)}";
                    }
                    break;
                // Replaces the N0 text with a size string, and only when the raw value was a long.
                case WSProfileAttributeID.Size
                    when originalValue is long value:
                    viewModel.Value = FileUtil.DeriveFileSizeString(value);
                    break;
                // On documents, this entry shows the doc-link caption, with the doc-link value in
                // brackets.
                case WSProfileAttributeID.CreationDate 
                    when originalValue != null && wObject is IWDocument iwDoc:
                    viewModel.Caption = GetCaptionByAttributeId(iwDoc, WSProfileAttributeID.DocLinkData, string.Empty);
                    viewModel.Value = $"[{iwDoc.GetAttributeValueByID(WSProfileAttributeID.DocLinkData)}]";
                    break;
                case WSProfileAttributeID.FolderEmail 
                    when wObject is IWFolder:
                    viewModel.Caption = LocalizableResources.LABEL_EMAIL;
                    viewModel.ToolTips = viewModel.Value?.ToString();
                    break;
            }

            // Runs after formatting, so the description is combined with the already formatted
            // value.
            ReviseProfileDescriptionViewModel(viewModel, wObject, attributeId);

            // Plain folders, not workspaces, overlay values from their document profile.
            if (wObject is IWFolder folder && !(wObject is IWWorkspace))
            {
                ReviseFolderDocumentProfileViewModel(viewModel, folder.DocumentProfile, attributeId);
            }
        }

        /// <summary>
        /// A non-null profile value replaces the Value and Alias set above, including any "#"
        /// prefix or size string. A null profile value keeps the folder's own values. Only DateTime
        /// and long values from the profile are reformatted.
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

        private static void ReviseProfileDescriptionViewModel(IFilePickerProfileViewModel viewModel, object wObject, WSProfileAttributeID attributeId)
        {
            // Only fields listed in the mapping get a description.
            if (!SProfileDescriptionMapping.TryGetValue(attributeId, out var descriptionId))
            {
                return;
            }

            var description = GetAttributeValueById(wObject, descriptionId);
            viewModel.Description = description?.ToString();

            // With neither a value nor a description, the entry is left as it is. Otherwise a null
            // side becomes an empty string before formatting.
            if (viewModel.Value == null && viewModel.Description == null)
            {
                return;
            }

            // User fields use the user-id and full-name format. Other mapped fields use the alias
            // and description format.
            switch (attributeId)
            {
                case WSProfileAttributeID.Author:
                case WSProfileAttributeID.IntendedRecipientUser:
                case WSProfileAttributeID.Operator:
                case WSProfileAttributeID.LastUser:
                case WSProfileAttributeID.InUseBy:
                    viewModel.Value = FormatUserIdFullName($"{viewModel.Value}", viewModel.Description ?? "");
                    break;
                default:
                    viewModel.Value = FormatAliasDescription($"{viewModel.Value}", viewModel.Description ?? "");
                    break;
            }
        }
    }
}
