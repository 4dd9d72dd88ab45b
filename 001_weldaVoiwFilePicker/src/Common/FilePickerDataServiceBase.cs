using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using weldaVo.iwFilePicker.AdvancedSearch.Controls;
using weldaVo.iwFilePicker.Common.Converters;
using weldaVo.iwFilePicker.DataGrid;
using weldaVo.iwFilePicker.DataGrid.Models;
using weldaVo.iwFilePicker.DataService;
using weldaVo.iwFilePicker.FilterMenu;
using weldaVo.iwFilePicker.SearchPanel;
using weldaVo.iwFilePicker.WObjectWrappers;
using weldaVo.iwObjects;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;

namespace weldaVo.iwFilePicker.Common
{
    using static IWInterfaces.WSProfileAttributeID;

    public class FilePickerDataServiceBase
    {
        private static readonly Dictionary<string, WSTypes> WsTypeMapping = new Dictionary<string, WSTypes>
        {
            {"document", WSTypes.WSTypes_Document},
            {"document_shortcut", WSTypes.WSTypes_DocumentShortcut},
            {"documentSearchFolder", WSTypes.WST_DOCUMENTSEARCH_FOLDER},
            {"email", WSTypes.WST_Email },
            {"folder", WSTypes.WST_FOLDER},
            {"folder_shortcut", WSTypes.WST_FOLDER_SHORTCUT},
            {"tab", WSTypes.WST_TAB},
            {"workspace", WSTypes.WST_WORKSPACE },
            {"workspace_shortcut", WSTypes.WST_WORKSPACE_SHORTCUT},
        };

        private static readonly Dictionary<string, IWObject> ResolvedShortcut = new Dictionary<string, IWObject>();

        private const string FP_REG_KEY_SOFTWARE = "Software\\weldaVo\\Work\\10.0\\NativeFilePicker";
        private const string FP_REG_KEY_SOFTWARE_INFOPANEL = FP_REG_KEY_SOFTWARE + "\\Info Panel";
        private const string FP_REG_KEY_SOFTWARE_INFOPANEL_VIEW = FP_REG_KEY_SOFTWARE + "\\Info Panel\\Views\\";
        private const string FP_REG_KEY_SOFTWARE_SEARCHHISTORY_KEY = FP_REG_KEY_SOFTWARE + "\\Search History";
        private const string FP_REG_KEY_USER_SELECTED_LIBRARIES = FP_REG_KEY_SOFTWARE + "\\User Selected Libraries";
        private const string FP_REG_KEY_SOFTWARE_VIEWS = FP_REG_KEY_SOFTWARE + "\\Views";
        private const string FP_REG_KEY_SOFTWARE_VIEWSCOLUMNWIDTH = FP_REG_KEY_SOFTWARE + "\\Views\\ColumnWidths";
        private const string FP_REG_KEY_SOFTWARE_ADVANCESEARCH = FP_REG_KEY_SOFTWARE + "\\Advanced Search";
        private const string FP_REG_KEY_SOFTWARE_ADVANCESEARCHFORMS = FP_REG_KEY_SOFTWARE + "\\Advanced Search\\Forms\\";
        private const string FP_REG_KEY_SOFTWARE_ADVANCESEARCH_NACHOLANGUAGESBINDINGS = "Languages";
        private const string FP_REG_KEY_MICROSOFT = "Software\\Microsoft\\Windows NT\\CurrentVersion\\Windows";
        private const string FP_REG_VALUE_MENU_DROP_ALIGNMENT = "MenuDropAlignment";
        private const string FP_REG_VALUE_LIBRARIES_NUM = "libraries";
        private const string REG_VALUE_VISIBLE = "Visible";
        private const string REG_VALUE_WIDTH = "Width";
        private const string REG_VALUE_HEIGHT = "Height";
        private const string REG_VALUE_TOP = "Top";
        private const string REG_VALUE_LEFT = "Left";
        private const string REG_VALUE_WINDOWSTATE = "WindowState";
        private const string REG_VALUE_SUPPRESS_OPTOUT_CONFIRM = "SuppressOptOutConfirmation";
        private const string REG_VALUE_USEADVANCESEARCH = "UseAdvanceSearch";
        private const string FromDatePicker = "FromDatePicker";
        private const string ToDatePicker = "ToDatePicker";

        protected FilePickerDataServiceBase()
        {
        }

        protected static string ToDefaultSecurityDescription(string rawValue)
        {
            switch (rawValue)
            {
                case "public":
                    return weldaVo.Common.Properties.LocalizableResources.DefaultSecurityPublic;
                case "view":
                    return weldaVo.Common.Properties.LocalizableResources.DefaultSecurityView;
                case "private":
                    return weldaVo.Common.Properties.LocalizableResources.DefaultSecurityPrivate;
                default:
                    // Values that are not recognised are shown as given, without localisation.
                    return rawValue;
            }
        }

        protected static string ToDefaultSecurityDescription(WSecurityType securityType)
        {
            switch (securityType)
            {
                case WSecurityType.kWSecurityTypePublic:
                    return weldaVo.Common.Properties.LocalizableResources.DefaultSecurityPublic;
                case WSecurityType.kWSecurityTypeView:
                    return weldaVo.Common.Properties.LocalizableResources.DefaultSecurityView;
                case WSecurityType.kWSecurityTypePrivate:
                    return weldaVo.Common.Properties.LocalizableResources.DefaultSecurityPrivate;
                default:
                    return securityType.ToString();
            }
        }

        protected static WSecurityType ToWSecurityType(string securityType)
        {
            switch (securityType)
            {
                case "public":
                    return WSecurityType.kWSecurityTypePublic;
                case "view":
                    return WSecurityType.kWSecurityTypeView;
                case "private":
                    return WSecurityType.kWSecurityTypePrivate;
                case "inherit":
                    return WSecurityType.kWSecurityTypeInherit;
                default:
                    // "inherit" is accepted here, but ToDefaultSecurity throws for Inherit, so the
                    // two conversions are not symmetric.
                    throw new ArgumentOutOfRangeException(nameof(securityType));
            }
        }

        protected static string ToDefaultSecurity(WSecurityType securityType)
        {
            switch (securityType)
            {
                case WSecurityType.kWSecurityTypePublic:
                    return "public";
                case WSecurityType.kWSecurityTypeView:
                    return "view";
                case WSecurityType.kWSecurityTypePrivate:
                    return "private";
                default:
                    throw new ArgumentOutOfRangeException(nameof(securityType));
            }
        }

        /// <summary>
        /// Get the Initials from name.
        /// </summary>
        /// <param name="value">Name to be used.</param>
        /// <returns>returns the initials.</returns>
        public static string GetInitials(string value)
        {
            try
            {
                // Words are split on spaces only, and words that do not start with a letter are
                // skipped. For example, "ann  de 3x" gives "AD".
                return !string.IsNullOrEmpty(value) ?
                    string.Concat(value.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Where(x => x.Length >= 1 && Char.IsLetter(x[0])).Select(x => Char.ToUpper(x[0]))) :
                    string.Empty;
            }
            catch
            {
                // in the case that something else is passed in other than spaces to remove.
                return string.IsNullOrWhiteSpace(value) ? string.Empty : value[0].ToString();
            }
        }

        /// <summary>
        /// Determines if wObject is Shortcut Type.
        /// </summary>
        /// <param name="wObject">wObject to be determined.</param>
        /// <returns>returns true if Shortcut Type, otherwise returns false.</returns>
        public static bool IsShortcut(IWObject wObject)
        {
            return wObject is IWDocumentShortcut || wObject is IWWorkspaceShortcut || wObject is IWFolderShortcut;
        }

        /// <summary>
        /// Resolve wObject shortcut.
        /// </summary>
        /// <param name="wObject">wObject to be resolved.</param>
        /// <returns>returns the resolve wObject.</returns>
        public static IWObject ResolveShortcut(IWObject wObject)
        {
            // This cache is static and keyed only by object ID, so it is shared by every server
            // and database until ClearCache is called. The Dictionary is not synchronised.
            if (ResolvedShortcut.ContainsKey(wObject.ID))
            {
                return ResolvedShortcut[wObject.ID];
            }

            IWObject result = null;

            // An object that is not one of the three shortcut types falls through and returns
            // null.
            switch (wObject)
            {
                case IWDocumentShortcut wDocShortCut:
                    IWDocument wDocument = wObject.Server.RestAgency.DocumentAgent.GetDocument(new WObject(wDocShortCut.TargetDatabase, wDocShortCut.TargetID));
                    if (wDocument != null)
                    {
                        result = new WDocumentWrapper(wDocument, wDocShortCut.Server);
                    }
                    break;

                case IWWorkspaceShortcut wWorkSpaceShortCut:
                    IWWorkspace wWorkspace = wObject.Server.RestAgency.WorkspaceAgent.GetWorkspaceProperties(new WObject(wWorkSpaceShortCut.TargetDatabase, wWorkSpaceShortCut.TargetID));
                    if (wWorkspace != null)
                    {
                        result = new WWorkspaceWrapper(wWorkspace, wWorkSpaceShortCut.Server);
                    }
                    break;

                case IWFolderShortcut wFolderShortcut:
                    IWFolder wFolder = wObject.Server.RestAgency.FolderAgent.GetFolder(wFolderShortcut.TargetDatabase, wFolderShortcut.TargetID);
                    if (wFolder != null)
                    {
                        result = new WFolderWrapper(wFolder, wFolderShortcut.Server);
                    }
                    break;
            }

            // Only successful lookups are cached. A shortcut whose target returned null is fetched
            // again on every call.
            if (result != null)
            {
                ResolvedShortcut.Add(wObject.ID, result);
            }

            return result;
        }

        /// <summary>
        /// Clears the resolvedShortcut cache.
        /// </summary>
        public static void ClearCache()
        {
            ResolvedShortcut.Clear();
        }

        /// <summary>
        /// Determines if what string data will be displayed from 2 available attributes.
        /// If first attribute has no data, the second attribute will be shown. 
        /// If second attribute has no data, the first attribute will be shown. 
        /// Returns an empty string if none of the attributes have any data, and null if both have data.
        /// </summary>
        /// <param name="first">first attribute data.</param>
        /// <param name="second">second attribute data.</param>
        /// <returns>The resulting string.</returns>
        private static string SingleNonEmptyStringFrom(string first, string second)
        {
            // The checks mix IsNullOrEmpty and IsNullOrWhiteSpace. With first = "   " and second =
            // null, no branch matches and the result is null. The callers then build a combined
            // string from the padded value.
            if (string.IsNullOrEmpty(first) && string.IsNullOrEmpty(second))
            {
                return string.Empty;
            }
            else if (!string.IsNullOrWhiteSpace(first) && string.IsNullOrEmpty(second))
            {
                return first;
            }
            else if (string.IsNullOrWhiteSpace(first) && !string.IsNullOrWhiteSpace(second))
            {
                return second;
            }

            return null;
        }

        /// <summary>
        /// Formats the name value as per user settings.
        /// </summary>
        /// <param name="userId">User ID.</param>
        /// <param name="fullName">Full name of the user.</param>
        /// <returns>Name formatted as per user settings.</returns>
        public static string FormatUserIdFullName(string userId, string fullName)
        {
            string id = userId ?? string.Empty;
            string fn = fullName ?? string.Empty;
            string sn = SingleNonEmptyStringFrom(userId, fullName);

            switch (CDisplayFormat.CreateInstance().UserFormat)
            {
                /*  ID | Full Name  */
                case UserFormat.USER_ID_FULL_NAME:
                    // A null result means both parts are present. The combined form is skipped
                    // when the full name already contains "id |", so an already formatted value is
                    // not prefixed twice.
                    return sn ?? (fn.Contains(id + " |") ? fn : id + " | " + fn);
                /*   ID   */
                case UserFormat.USER_ID:
                    return id;
                /*   FULL_NAME   */
                case UserFormat.USER_FULL_NAME:
                    return fn;
                /*   Full name | ID   */
                case UserFormat.USER_FULL_NAME_ID:
                    // The same guard applies in reverse order: a full name already containing "|
                    // id" is returned unchanged.
                    return sn ?? (fn.Contains("| " + id) ? fn : fn + " | " + id);
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Formats the alias value as per user settings.
        /// </summary>
        /// <param name="alias">Alias.</param>
        /// <param name="description">Description.</param>
        /// <returns>Name formatted as per user settings.</returns>
        public static string FormatAliasDescription(string alias, string description)
        {
            string al = alias ?? string.Empty;
            string ds = description ?? string.Empty;

            switch (CDisplayFormat.CreateInstance().MetadataFormat)
            {
                case MetadataFormat.ALIAS_DESCRIPTION:
                    // The same rule holds for metadata: a description already containing "alias |"
                    // is returned as it is, not as "alias | alias | …".
                    return SingleNonEmptyStringFrom(alias, description) ?? (ds.Contains($"{al} |") ? ds : $"{al} | {ds}");
                case MetadataFormat.DESCRIPTION:
                    return ds;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Converts to wsTypes.
        /// </summary>
        /// <param name="types">Types to convert.</param>
        /// <returns>result wsTypes.</returns>
        public static WSTypes[] ConvertToWsTypes(ArrayList types)
        {
            // Unknown type names map to kWSTYPES_EMPTY instead of throwing, so the result always
            // has one element per input. A non-string element makes Cast throw.
            return types.Cast<string>().Select(type => WsTypeMapping.ContainsKey(type) ? WsTypeMapping[type] : WSTypes.WST_UNKNOWN).ToArray();
        }

        /// <summary>
        /// Converts into ArrayList wsTypes.
        /// </summary>
        /// <param name="enumObjectSelectionType">Types to convert.</param>
        /// <returns>result ArrayList wsTypes.</returns>
        public static ArrayList ConvertToWsTypes(IWEnumObjectSelectionType enumObjectSelectionType)
        {
            ArrayList result = new ArrayList();
            // Each flag is tested on its own, so a combined value yields several names, always in
            // this fixed order.
            if ((enumObjectSelectionType & IWEnumObjectSelectionType.kWorkSpace) == IWEnumObjectSelectionType.kWorkSpace)
            {
                result.Add("workspace");
            }
            if ((enumObjectSelectionType & IWEnumObjectSelectionType.kTab) == IWEnumObjectSelectionType.kTab)
            {
                result.Add("tab");
            }
            if ((enumObjectSelectionType & IWEnumObjectSelectionType.kFolder) == IWEnumObjectSelectionType.kFolder)
            {
                result.Add("folder");
            }
            if ((enumObjectSelectionType & IWEnumObjectSelectionType.kEmail) == IWEnumObjectSelectionType.kEmail)
            {
                result.Add("email");
            }
            if ((enumObjectSelectionType & IWEnumObjectSelectionType.kDocument) == IWEnumObjectSelectionType.kDocument)
            {
                result.Add("document");
            }
            return result;
        }

        /// <summary>
        /// Converts from ArrayList wsTypes.
        /// </summary>
        /// <param name="wsTypes">Types to convert.</param>
        /// <returns>result object selection type.</returns>
        public static IWEnumObjectSelectionType ConverFromWsTypes(ArrayList wsTypes)
        {
            IWEnumObjectSelectionType result = IWEnumObjectSelectionType.kEmpty;
            foreach (var type in wsTypes)
            {
                // Matching is ordinal and case-sensitive. Names that are not recognised add no
                // flag, so an empty or unknown list gives kEmpty.
                if (string.Compare("workspace", type.ToString(), StringComparison.Ordinal) == 0)
                {
                    result |= IWEnumObjectSelectionType.kWorkSpace;
                }
                if (string.Compare("folder", type.ToString(), StringComparison.Ordinal) == 0)
                {
                    result |= IWEnumObjectSelectionType.kFolder;
                }
                if (string.Compare("tab", type.ToString(), StringComparison.Ordinal) == 0)
                {
                    result |= IWEnumObjectSelectionType.kTab;
                }
                if (string.Compare("email", type.ToString(), StringComparison.Ordinal) == 0)
                {
                    result |= IWEnumObjectSelectionType.kEmail;
                }
                if (string.Compare("document", type.ToString(), StringComparison.Ordinal) == 0)
                {
                    result |= IWEnumObjectSelectionType.kDocument;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns defined caption for a given profile attribute ID.
        /// </summary>
        /// <param name="wObject">WObject instance.</param>
        /// <param name="attributeId">Profile attribute ID.</param>
        /// <param name="defaultCaption">Default caption to be used if not defined.</param>
        /// <returns>Caption for a given profile attribute ID.</returns>
        public static string GetCaptionByAttributeId(IWObject wObject, WSProfileAttributeID attributeId, string defaultCaption)
        {
            switch (wObject)
            {
                case IWDocument document:
                    return GetCaptionByAttributeId(document.Server, attributeId, defaultCaption);

                case IWWorkspace workspace:
                    return GetCaptionByAttributeId(workspace.Server, attributeId, defaultCaption);

                case IWFolder folder:
                    return GetCaptionByAttributeId(folder.Server, attributeId, defaultCaption);
            }

            // For objects that are not a document, workspace or folder, the enum member name is
            // returned. defaultCaption is ignored in that case.
            return attributeId.ToString();
        }

        public static string GetCaptionByAttributeId(IWWeldaVoServer server, WSProfileAttributeID attributeId, string defaultCaption)
        {
            // When the server has no captions, or the lookup returns null, defaultCaption is used.
            return server.Captions?.GetLabelByID(attributeId, defaultCaption) ?? defaultCaption;
        }

        /// <summary>
        /// Read whether the Info Panel visible state.
        /// </summary>
        public static bool ReadInfoPanelVisibleValue()
        {
            return RegistryHandler.GetDWORDValue(FP_REG_KEY_SOFTWARE_INFOPANEL, REG_VALUE_VISIBLE, 0) == 1;
        }

        /// <summary>
        /// Update the Info Panel visible state into file.
        /// </summary>
        public static void UpdateInfoPanelVisibleValue(bool visibleValue)
        {
            RegistryHandler.SetDWORDValue(FP_REG_KEY_SOFTWARE_INFOPANEL, REG_VALUE_VISIBLE, visibleValue ? 1 : 0);
        }

        /// <summary>
        /// Read width of the info panel.
        /// </summary>
        public static double ReadInfoPanelWidth()
        {
            // The width is stored as a DWORD, so fractional widths are truncated on write. 409 is
            // used when no value has been saved.
            return RegistryHandler.GetDWORDValue(FP_REG_KEY_SOFTWARE_INFOPANEL, REG_VALUE_WIDTH, 409);
        }

        /// <summary>
        /// Update the info panel width into file.
        /// </summary>
        public static void UpdateInfoPanelWidth(double width)
        {
            RegistryHandler.SetDWORDValue(FP_REG_KEY_SOFTWARE_INFOPANEL, REG_VALUE_WIDTH, (int) width);
        }

        /// <summary>
        /// Read SuppressOptOutConfirmation value.
        /// </summary>
        public static bool ReadSuppressOptOutConfirmation()
        {
            return RegistryHandler.GetDWORDValue(FP_REG_KEY_SOFTWARE, REG_VALUE_SUPPRESS_OPTOUT_CONFIRM, 0) == 1;
        }

        /// <summary>
        /// Update SuppressOptOutConfirmation value.
        /// </summary>
        public static void UpdateSuppressOptOutConfirmation(bool suppress)
        {
            RegistryHandler.SetDWORDValue(FP_REG_KEY_SOFTWARE, REG_VALUE_SUPPRESS_OPTOUT_CONFIRM, suppress ? 1 : 0);
        }

        /// <summary>
        /// Update the search scroll into file.
        /// </summary>
        public static void UpdateSearchHistory(SearchType searchType, string[] texts)
        {
            // The search type's numeric value is used as the registry value name, one per type.
            // Entries are comma-joined, so any text that contains a comma is split into separate
            // entries when read back.
            RegistryHandler.SetStringValue(FP_REG_KEY_SOFTWARE_SEARCHHISTORY_KEY, $"{(int)searchType}", texts.Any() ? string.Join(",", texts) : string.Empty);
        }

        /// <summary>
        /// Read the search history.
        /// </summary>
        public static string[] ReadSearchHistory(SearchType searchType)
        {
            string stringValue = RegistryHandler.GetStringValue(FP_REG_KEY_SOFTWARE_SEARCHHISTORY_KEY, $"{(int)searchType}", string.Empty);
            if (!string.IsNullOrEmpty(stringValue))
            {
                // An empty saved string gives an empty array rather than one empty element.
                return stringValue.Split(',');
            }
            return Array.Empty<string>();
        }

        public static string[] ReadUserSelectedLibraries()
        {
            string stringValue = RegistryHandler.GetStringValue(FP_REG_KEY_USER_SELECTED_LIBRARIES, FP_REG_VALUE_LIBRARIES_NUM, string.Empty);
            if (!string.IsNullOrEmpty(stringValue))
            {
                return stringValue.Split(',');
            }
            return Array.Empty<string>();
        }

        internal static void UpdateUserSelectedLibraries(string libraries)
        {
            // Null is stored as an empty string, which the read side turns into an empty array.
            RegistryHandler.SetStringValue(FP_REG_KEY_USER_SELECTED_LIBRARIES, FP_REG_VALUE_LIBRARIES_NUM, !string.IsNullOrEmpty(libraries) ? libraries : string.Empty);
        }

        /// <summary>
        /// Caches the column ordering in Registry Hive in a comma separated format.
        /// </summary>
        /// <param name="oContainer">the current container where the column ordering originated.</param>
        /// <param name="columns">An ordered list of columns.</param>
        public static void WriteViewByType(IFilePickerContainer oContainer, IWGridViewField[] columns)
        {
            WriteViewByType(GetViewType(oContainer), columns);
        }

        /// <summary>
        /// Caches the column ordering in Registry Hive in a comma separated format.
        /// </summary>
        /// <param name="wSTypes">the workspace type with the given column ordering.</param>
        /// <param name="columns">An ordered list of columns.</param>
        public static void WriteViewByType(WSTypes wSTypes, IWGridViewField[] columns)
        {
            // Column order is stored as the numeric attribute IDs, comma-joined, under the view
            // type's integer value.
            RegistryHandler.SetStringValue(FP_REG_KEY_SOFTWARE_VIEWS, $"{(int)wSTypes}", string.Join(",", columns.Select(column => $"{(int)column.ID}").ToArray()));
        }

        /// <summary>
        /// Retrieves the cached column ordering of the given container.  If no column ordering has
        /// been cached (i.e. Registry does not contain the ordering,) then an empty array is returned.
        /// </summary>
        /// <param name="oContainer">the current container where the column ordering originated.</param>
        /// <returns>an ordered list of columns.</returns>
        public static IWGridViewField[] ReadViewByType(IFilePickerContainer oContainer)
        {
            return ReadViewByType(GetViewType(oContainer));
        }

        /// <summary>
        /// Retrieves the cached column ordering of the given container.  If no column ordering has
        /// been cached (i.e. Registry does not contain the ordering,) then an empty array is returned.
        /// </summary>
        /// <param name="wsType">the workspace type with the given column ordering.</param>
        /// <returns>an ordered list of columns.</returns>
        public static IWGridViewField[] ReadViewByType(WSTypes wsType)
        {
            List<IWGridViewField> columns = new List<IWGridViewField>();
            string values = RegistryHandler.GetStringValue(FP_REG_KEY_SOFTWARE_VIEWS, $"{(int)wsType}", string.Empty);

            if (string.IsNullOrEmpty(values))
                return columns.ToArray();

            // Entries that are not numeric, or are not defined in WSProfileAttributeID, are
            // skipped silently. This lets saved orders survive IDs being removed from the enum.
            foreach (string value in values.Split(','))
                if (int.TryParse(value, out var id) && Enum.IsDefined(typeof(WSProfileAttributeID), id))
                    columns.Add(new CWGridViewField((WSProfileAttributeID)id, string.Empty));

            return columns.ToArray();
        }

        /// <summary>
        /// returns WSTypes of grid
        /// </summary>
        /// <param name="oContainer">IFilePickerContainer of grid</param>
        /// <returns>WSTypes of given container</returns>
        public static WSTypes GetViewType(IFilePickerContainer oContainer)
        {
            // Case order matters. Pattern matching takes the first match, so the guarded
            // IFilePickerFolder cases must stay distinct. A container that implements several of
            // these interfaces takes the earliest one.
            switch (oContainer)
            {
                case IFilePickerMyMatters _:
                    return WSTypes.WST_WORKSPACE_SHORTCUT;

                case IFilePickerRecentWorkSpaces _:
                case IFilePickerWorkSpace _:
                case IFilePickerWorkspaces _:
                case CFilePickerClient _:
                    return WSTypes.WST_WORKSPACE;

                case IFilePickerRecentDocuments _:
                case IFilePickerSearchDocuments _:
                case IFilePickerDocuments _:
                // Plain document folders, meaning neither email views nor categories, share the
                // document column layout.
                case IFilePickerFolder documentFolder when documentFolder.ViewType != "email" && !documentFolder.IsCategory:
                    // Search results use the email layout only when the selected scope is Emails;
                    // every other scope uses the document layout.
                    return !(oContainer is IFilePickerSearchDocuments iPFSearchDocuments) ||
                        iPFSearchDocuments.SelectedScope != SearchType.Emails ? WSTypes.WSTypes_Document : WSTypes.WST_Email;

                case IFilePickerRecentFolders _:
                case IFilePickerBrowseFolders _:
                case IFilePickerWorkSpaceRootFolders _:
                case IFilePickerFolders _:
                    return WSTypes.WST_FOLDER;

                case IFilePickerRecentEMails _:
                case CFilePickerEMails _:
                case IFilePickerEMails _:
                    return WSTypes.WST_Email;

                case IFilePickerFolder folder when folder.ViewType == "email" && !folder.IsCategory:
                    return WSTypes.WST_Email;

                case IFilePickerMyFavorites _:
                case IFilePickerFolder categoryFolder when categoryFolder.IsCategory:
                    return WSTypes.kWSCATEGORY;

                case IFilePickerRecentClients _:
                case IFilePickerBrowseClients _:
                    return WSTypes.WST_Client;

                default:
                    // Any container not listed here shares the document view settings.
                    return WSTypes.WSTypes_Document;
            }
        }

        /// <summary>
        /// Retrieves the cached column ordering of the given container.  If no column ordering has
        /// been cached (i.e. Registry does not contain the ordering,) then an empty list is returned.
        /// </summary>
        /// <param name="wsType">the workspace type with the given column ordering.</param>
        /// <returns>a list of Column names.</returns>
        public static List<string> ReadViewByTypeStr(WSTypes wsType)
        {
            List<string> result = new List<string>();
            // An empty type has no stored view, so the registry is not read.
            if (wsType == WSTypes.WST_UNKNOWN)
            {
                return result;
            }

            IWGridViewField[] fieldNames = ReadViewByType(wsType);
            if (fieldNames == null)
            {
                return result;
            }
            foreach (var gridField in fieldNames)
            {
                result.Add(Enum.GetName(typeof(WSProfileAttributeID), gridField.ID));
            }
            return result;
        }

        /// <summary>
        /// converts the DataGridWSTypesRef object to WSTypes
        /// </summary>
        /// <param name="gridId">gridId to be converted.</param>
        /// <returns>WSTypes of given gridId</returns>
        public static WSTypes DataGridToWSType(string gridId)
        {
            // Enum.IsDefined with a string needs an exact, case-sensitive member name. A name that
            // is not defined returns empty instead of letting Enum.Parse throw.
            if (string.IsNullOrEmpty(gridId) || !Enum.IsDefined(typeof(DataGridWSTypesRef), gridId))
            {
                return WSTypes.WST_UNKNOWN;
            }
            // The DataGridWSTypesRef member's numeric value must also exist in WSTypes, because
            // the cast at the end reuses that number.
            if (!Enum.IsDefined(typeof(WSTypes), (int)Enum.Parse(typeof(DataGridWSTypesRef), gridId)))
            {
                return WSTypes.WST_UNKNOWN;
            }
            return (WSTypes)Enum.Parse(typeof(DataGridWSTypesRef), gridId);
        }

        /// <summary>
        /// converts the CntrlCenter Filters to ProfAttrIdword WSProfileAttributeID
        /// </summary>
        /// <param name="controlCenterProperty">controlCenterProperty to be converted.</param>
        /// <returns>WSProfileAttributeID of given CntrlCenter Filter</returns>
        public static string CntrlCenterPropToProfAttrId(string controlCenterProperty)
        {
            string profAttrIdword = null;
            if (!string.IsNullOrEmpty(controlCenterProperty))
            {
                // "class" and "operator" are C# keywords, so the enum members carry a leading
                // underscore. The input is adjusted to match.
                if (controlCenterProperty == "class" || controlCenterProperty == "operator")
                {
                    controlCenterProperty = "_" + controlCenterProperty;
                }
            }
            if (string.IsNullOrEmpty(controlCenterProperty) ||
                !Enum.IsDefined(typeof(CntrlCentPropProfileAttrId), controlCenterProperty))
            {
                return profAttrIdword;
            }

            // The mapping goes through the shared numeric value. Names that have no
            // WSProfileAttributeID counterpart return null.
            if (!Enum.IsDefined(typeof(WSProfileAttributeID),
                (int)Enum.Parse(typeof(CntrlCentPropProfileAttrId), controlCenterProperty)))
            {
                return profAttrIdword;
            }

            return Enum.GetName(typeof(WSProfileAttributeID),
                (int)Enum.Parse(typeof(CntrlCentPropProfileAttrId), controlCenterProperty));
        }

        /// <summary>
        /// converts the WSProfileAttributeID object to CntrlCenter Filter/s
        /// </summary>
        /// <param name="proflAttributeId">proflAttributeId to be converted.</param>
        /// <returns>cntrCntrProps[] array of given proflAttributeId</returns>
        public static string[] ProfAttrIdToCntrlCenterProp(string proflAttributeId)
        {
            if (string.IsNullOrEmpty(proflAttributeId) ||
                !Enum.IsDefined(typeof(WSProfileAttributeID), proflAttributeId))
            {
                return Array.Empty<string>();
            }
            if (!Enum.IsDefined(typeof(CntrlCentPropProfileAttrId),
                (int)Enum.Parse(typeof(WSProfileAttributeID), proflAttributeId)))
            {
                return Array.Empty<string>();
            }

            // multiple cntrCenterProperties can map to a single profAttributeId
            List<String> cntrCenterProperties = new List<string>();
            // Several enum names can share one value, so every name is scanned. Underscored
            // keyword names are returned without the underscore.
            foreach (string cntrCenterProp in Enum.GetNames(typeof(CntrlCentPropProfileAttrId)))
            {
                if ((int)Enum.Parse(typeof(WSProfileAttributeID), proflAttributeId) ==
                    (int)Enum.Parse(typeof(CntrlCentPropProfileAttrId), cntrCenterProp))
                {
                    if (!cntrCenterProperties.Contains(cntrCenterProp))
                    {
                        cntrCenterProperties.Add((cntrCenterProp == "_class" || cntrCenterProp == "_operator") ?
                            cntrCenterProp.Replace("_", "") : cntrCenterProp);
                    }
                }
            }
            return cntrCenterProperties.ToArray();
        }

        /// <summary>
        /// Returns the user's preferred database for a given WServer.
        /// </summary>
        /// <returns>the user's preferred database.</returns>
        internal static string UserPreferredDatabase(IWWeldaVoServer serverInstance)
        {
            if (serverInstance != null)
            {
                if (!string.IsNullOrEmpty(serverInstance.LoginUser?.preferred_database))
                {
                    return serverInstance.LoginUser?.preferred_database;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Computes the list of databases for a given server.
        /// </summary>
        /// <param name="wServer">the server whose databases we would like to enumerate.</param>
        /// <returns>list of databases</returns>
        public static HashSet<string> ServerDabaseList(IWWeldaVoServer wServer)
        {
            HashSet<string> serverDatabases = new HashSet<string>();
            // Any exception from the server properties is swallowed, and whatever was collected
            // before it is returned, which may be an empty set. The HashSet removes names found in
            // both lists.
            try
            {
                string[] databases = wServer.Databases;
                if (databases != null)
                {
                    foreach (string database in databases)
                    {
                        serverDatabases.Add(database);
                    }
                }

                string[] farDatabases = wServer.FarDatabases;
                if (farDatabases != null)
                {
                    foreach (string FarDatabase in farDatabases)
                    {
                        serverDatabases.Add(FarDatabase);
                    }
                }
            }
            catch { }
            return serverDatabases;
        }

        /// <summary>
        /// Update the info panel view with Profile Attribute Ids to Registry file
        /// </summary>
        public static void WriteInfoPanelView(string server, string view, WSProfileAttributeID[] attributes)
        {
            // An empty attribute list is never written, so the previously saved view stays in
            // place.
            if (attributes.Any())
            {
                // The view name is appended to the key path, and the server name is the value
                // name, so each server keeps its own layout per view.
                RegistryHandler.SetStringValue(FP_REG_KEY_SOFTWARE_INFOPANEL_VIEW + view, server,
                    string.Join(",", attributes.Select(x => $"{(int)x}").ToArray()));
            }
        }

        /// <summary>
        /// Read the info panel view from file.
        /// </summary>
        public static WSProfileAttributeID[] ReadInfoPanelView(string server, string view)
        {
            List<WSProfileAttributeID> attributes = new List<WSProfileAttributeID>();
            string values = RegistryHandler.GetStringValue(FP_REG_KEY_SOFTWARE_INFOPANEL_VIEW + view, server, string.Empty);

            if (string.IsNullOrEmpty(values))
                return attributes.ToArray();

            foreach (string value in values.Split(','))
                if (int.TryParse(value, out int id) && Enum.IsDefined(typeof(WSProfileAttributeID), id))
                    attributes.Add((WSProfileAttributeID)id);

            return attributes.ToArray();
        }

        /// <summary>
        /// Converts a dictionary object to NameValueCollection object
        /// </summary>
        /// <param name="dictionary">System.Collections.Generic.Dictionary object</param>
        /// <returns>System.Collections.Specialized.NameValueCollection object</returns>
        public static NameValueCollection ConvertToNameValueCollection(Dictionary<string, string[]> dictionary)
        {
            var collection = new NameValueCollection();

            foreach (var kvp in dictionary)
            {
                string key = kvp.Key;

                // Repeated keys accumulate, because NameValueCollection.Add appends values instead
                // of replacing them.
                foreach (var value in kvp.Value)
                {
                    collection.Add(key, value);
                }
            }

            return collection;
        }

        /// <summary>
        /// Read the window size from file.
        /// </summary>
        public static void ReadWindowSize(out WindowState windowState, out double top, out double left, out double width,
            out double height)
        {
            top = RegistryHandler.GetDWORDValue(FP_REG_KEY_SOFTWARE_VIEWS, REG_VALUE_TOP, 0);
            left = RegistryHandler.GetDWORDValue(FP_REG_KEY_SOFTWARE_VIEWS, REG_VALUE_LEFT, 0);
            width = RegistryHandler.GetDWORDValue(FP_REG_KEY_SOFTWARE_VIEWS, REG_VALUE_WIDTH, 1200);
            height = RegistryHandler.GetDWORDValue(FP_REG_KEY_SOFTWARE_VIEWS, REG_VALUE_HEIGHT, 800);
            // The stored integer is cast straight to WindowState; 0 is Normal. The defaults are a
            // 1200 by 800 window at position 0,0.
            windowState = (WindowState)RegistryHandler.GetDWORDValue(FP_REG_KEY_SOFTWARE_VIEWS, REG_VALUE_WINDOWSTATE, 0);
        }

        /// <summary>
        /// Update the window state into file.
        /// </summary>
        public static void WriteWindowSize(WindowState windowState, double top, double left, double width, double height)
        {
            RegistryHandler.SetDWORDValue(FP_REG_KEY_SOFTWARE_VIEWS, REG_VALUE_WINDOWSTATE, (int)windowState);
            // Position and size are saved only in Normal state. This keeps the restored bounds
            // from being overwritten by minimized or maximized values.
            if (windowState == WindowState.Normal)
            {
                RegistryHandler.SetDWORDValue(FP_REG_KEY_SOFTWARE_VIEWS, REG_VALUE_TOP, (int)top);
                RegistryHandler.SetDWORDValue(FP_REG_KEY_SOFTWARE_VIEWS, REG_VALUE_LEFT, (int)left);
                RegistryHandler.SetDWORDValue(FP_REG_KEY_SOFTWARE_VIEWS, REG_VALUE_WIDTH, (int)width);
                RegistryHandler.SetDWORDValue(FP_REG_KEY_SOFTWARE_VIEWS, REG_VALUE_HEIGHT, (int)height);
            }
        }

        /// <summary>
        /// Find the parent file picker window.
        /// </summary>
        public static FrameworkElement GetFilePickerMainWindow(FrameworkElement childElement)
        {
            // The search walks the logical Parent chain. It returns null when it reaches a parent
            // that is not a FrameworkElement, or the root, before finding FilePickerWindow.
            if (childElement?.Parent == null)
            {
                return null;
            }

            if (childElement.Parent is FilePickerWindow mainWindow)
            {
                return mainWindow;
            }

            return GetFilePickerMainWindow(childElement.Parent as FrameworkElement);
        }

        public static void UpdateUseAdvanceSearchValue(bool value)
        {
            RegistryHandler.SetDWORDValue(FP_REG_KEY_SOFTWARE, REG_VALUE_USEADVANCESEARCH, value ? 1 : 0);
        }

        public static bool ReadUseAdvanceSearchValue()
        {
            return RegistryHandler.GetDWORDValue(FP_REG_KEY_SOFTWARE, REG_VALUE_USEADVANCESEARCH, 0) == 1;
        }

        /// <summary>
        /// These key names are registry subkey names for saved advanced search fields. Changing one
        /// loses settings that were stored under the old name.
        /// </summary>
        private static string GetSearchTypeKey(SearchType searchType)
        {
            string searchTypeKey;
            switch (searchType)
            {
                case SearchType.Documents:
                    searchTypeKey = FilePickerConstants.Documents;
                    break;
                case SearchType.Workspaces:
                    searchTypeKey = "Workspaces";
                    break;
                case SearchType.Folders:
                    searchTypeKey = "folders";
                    break;
                case SearchType.Clients:
                    searchTypeKey = "CustomTabMetadata";
                    break;
                case SearchType.Emails:
                    searchTypeKey = "email";
                    break;
                case SearchType.Docs_And_Emails:
                    searchTypeKey = "DocumentsAndEmails";
                    break;
                case SearchType.None:
                    searchTypeKey = FilePickerConstants.Documents;
                    break;
                default:
                    // Any SearchType value not listed here throws rather than falling back to a
                    // default key.
                    throw new ArgumentOutOfRangeException(nameof(searchType), searchType, null);
            }

            return searchTypeKey;
        }
        public static void WriteAdvancedSearchSearchFields(string server, SearchType searchType, string[] keys)
        {
            var searchTypeKey = GetSearchTypeKey(searchType);

            // Field keys are comma-joined, so a key containing a comma would be split when read
            // back.
            var keysValues = string.Join(",", keys);

            RegistryHandler.SetStringValue(
                FP_REG_KEY_SOFTWARE_ADVANCESEARCHFORMS + searchTypeKey, server, keysValues);
        }
        public static string GetSearchCriteriaConfigName(SearchType searchType)
        {
            string configName = "Documents";
            switch (searchType)
            {
                case SearchType.Documents:
                    configName = "Documents";
                    break;
                case SearchType.Workspaces:
                    configName = "Workspaces";
                    break;
                case SearchType.Emails:
                    configName = "Emails";
                    break;
                case SearchType.Docs_And_Emails:
                    configName = "DocsAndEmails";
                    break;
                case SearchType.Folders:
                    configName = "Folders";
                    break;
                case SearchType.Clients:
                    configName = "CustomTabMetadata";
                    break;
                case SearchType.None:
                    configName = "Documents";
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(searchType), searchType, null);
            }

            return configName;
        }
        public static string[] ReadAdvancedSearchFields(string server, SearchType searchType)
        {
            var searchTypeKey = GetSearchTypeKey(searchType);
            // Empty entries are removed on read, so a blank stored value gives an empty array.
            return
                RegistryHandler.GetStringValue(FP_REG_KEY_SOFTWARE_ADVANCESEARCHFORMS + searchTypeKey, server, string.Empty)
                    .Split(new char[] {','}, StringSplitOptions.RemoveEmptyEntries);
        }
        /// <summary>
        /// Gets the local saved values for Advanced Search Languages.
        /// </summary>
        public static string[] ReadAdvanceSearchLanguagesValues()
        {
            return
                RegistryHandler.GetStringValue(FP_REG_KEY_SOFTWARE_ADVANCESEARCH, FP_REG_KEY_SOFTWARE_ADVANCESEARCH_NACHOLANGUAGESBINDINGS, string.Empty)
                    .Split(new char[] {','}, StringSplitOptions.RemoveEmptyEntries);
        }
        /// <summary>
        /// Writes the Advanced Search Languages to registry.
        /// </summary>
        public static void WriteAdvancedSearchSearchLanguages(string[] keys)
        {
            var keysValues = string.Join(",", keys);

            RegistryHandler.SetStringValue(
                FP_REG_KEY_SOFTWARE_ADVANCESEARCH, FP_REG_KEY_SOFTWARE_ADVANCESEARCH_NACHOLANGUAGESBINDINGS, keysValues);
        }
        /// <summary>
        /// Sets the String format, Semantic editor and formatted size on the grid as required
        /// </summary>
        /// <param name="item">column in grid</param>
        public static void SetColumnFormat(DataGridColumn item)
        {
            if (!(item is WeldaVoDataGridTextColumn column))
                return;

            string attrId = column.Name;
            ControlType controlType = AdvancedSearchCtrlFactory.GetControlTypeFromId(attrId);
            BindingBase binding = column.Binding;

            if (binding == null)
                return;

            if (controlType == ControlType.Date)
            {
                // "g" is the general date and time pattern: short date plus short time, in the
                // current culture.
                binding.StringFormat = "g";
                return;
            }

            if (controlType == ControlType.Numeric)
            {
                // "N0" groups thousands with no decimals, for example 12345 becomes "12,345".
                binding.StringFormat = "N0";

                //if Workspace/Document number or version number then show the number with two decimals
                if (attrId == $"{imProfileWorkspaceID}" || 
                    attrId == $"{imProfileDocNum}" ||
                    attrId == $"{imProfileVersion}" ||
                    attrId == "eiSubtabOrder")
                {
                    //Ex: 8.00
                    binding.StringFormat = "N2";
                }

                //if document size is the attribute then show the size in semantic
                if (attrId != $"{imProfileSize}" ||
                    !(binding is Binding))
                    return;

                // StringFormat is cleared so that it does not apply on top of the converter's
                // output.
                binding.StringFormat = null;
                (binding as Binding).Converter = new FileSizeConverter();
            }
        }

        /// <summary>
        /// Read windows menu drop alignment.
        /// </summary>
        public static string ReadWindowsMenuDropAlignment()
        {
            // "1" is returned when the Windows setting is not present.
            return RegistryHandler.GetStringValue(FP_REG_KEY_MICROSOFT, FP_REG_VALUE_MENU_DROP_ALIGNMENT, "1");
        }

        /// <summary>
        /// Caches the column width based on type.
        /// </summary>
        /// <param name="wSTypes">the workspace type with the given column width.</param>
        /// <param name="columns">a list of columns.</param>
        public static void WriteViewColumnWidthByType(WSTypes wSTypes, string[] columns)
        {
            // The empty type is never persisted, so widths are not shared under a meaningless key.
            if (wSTypes == WSTypes.WST_UNKNOWN)
            {
                return;
            }

            RegistryHandler.SetStringValue(FP_REG_KEY_SOFTWARE_VIEWSCOLUMNWIDTH,
                $"{(int)wSTypes}", string.Join(",", columns));
        }

        /// <summary>
        /// Get's column width based on the User Define Attribute Number like Custom 21 .
        /// </summary>
        /// <param name="wSType">The wSType Whose Workspace/Documents Size.</param>
        /// <param name="columnId">the Column Attribute Number.</param>
        /// <returns>The Column width of type Double.</returns>
        public static double ReadViewColumnWidthByTypeColumnId(WSTypes wSType, object columnId)
        {
            // A return of -1 means no stored width. That covers no settings for the type, an
            // unrecognised column id, and an id with no entry.
            int settingNotFound = -1;

            string[] items = ReadColumnWidthSettingsByType(wSType);
            if (items == null || items.Length == 0)
            {
                return -1;
            }

            WSProfileAttributeID wSProfileAttributeID;
            // A column id may arrive as the enum member's name or as the enum value itself. Any
            // other type is treated as not found.
            if (columnId is string source && Enum.IsDefined(typeof(WSProfileAttributeID), source))
            {
                wSProfileAttributeID = (WSProfileAttributeID)Enum.Parse(typeof(WSProfileAttributeID), source);
            }
            else if (columnId is WSProfileAttributeID profileAttribute)
            {
                wSProfileAttributeID = profileAttribute;
            }
            else
            {
                return -1;
            }

            foreach (string item in items)
            {
                string[] viewColumnWidth = item.Split(',');
                if (viewColumnWidth.Length == 2 && Convert.ToInt32(viewColumnWidth[0].Replace("[", "").Trim()) ==
                    (int)wSProfileAttributeID)
                {
                    return Convert.ToDouble(viewColumnWidth[1].Replace("]", "").Trim());
                }
            }

            return settingNotFound;
        }

        /// <summary>
        /// Retrieves the the column width settings array of the given container.  If no column width setting has
        /// been cached (i.e. Registry does not contain the workspace/documents size.) then an blank array is returned.
        /// </summary>
        /// <param name="wSType">the workspace type with the given column width.</param>
        /// <returns>Array of string.</returns>
        public static string[] ReadColumnWidthSettingsByType(WSTypes wSType)
        {
            List<string> result = new List<string>();
            string data = RegistryHandler.GetStringValue(FP_REG_KEY_SOFTWARE_VIEWSCOLUMNWIDTH, $"{(int)wSType}", string.Empty);
            if (string.IsNullOrEmpty(data))
            {
                return result.ToArray();
            }

            // The stored string is a comma-joined list of "[id, width]" pairs, so commas also
            // occur inside each pair. Characters are pushed one by one, and a comma that directly
            // follows "]" is treated as the separator between pairs and is not pushed. Example:
            // "[5, 120],[7, 80]" yields "[5,120]" and "[7,80]".
            Stack chars = new Stack();
            for (int i = 0; i < data.Length; i++)
            {
                // Each character is trimmed, so spaces become empty strings. They are pushed but
                // add nothing when the stack is joined, which drops all whitespace from the
                // entries.
                string item = data[i].ToString().Trim();
                if (chars.Count == 0 || item != "," || chars.Peek().ToString() != "]")
                {
                    chars.Push(item);
                }

                // The last character always flushes the stack, so a trailing entry with no closing
                // "]" is still returned as a fragment.
                if ((item == "," && chars.Peek().ToString() == "]") || i == data.Length - 1)
                {
                    string viewWidthStr = GetSettingStackStr(chars);
                    if (!string.IsNullOrEmpty(viewWidthStr))
                    {
                        result.Add(viewWidthStr);
                    }
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Retrieves the the setting stack str by the width setting stack.
        /// </summary>
        /// <param name="settingStack">the column width setting stack.</param>
        /// <returns>Settting as string.</returns>
        private static string GetSettingStackStr(Stack settingStack)
        {
            string result = string.Empty;

            if (settingStack == null)
            {
                return result;
            }

            while (settingStack.Count > 0)
            {
                // Popping yields the characters in reverse order, so each one is prepended to
                // rebuild the original left-to-right text.
                result = $"{settingStack.Pop()}{result}";
            }

            return result;
        }

        /// <summary>
        /// Creates a Black Out filter for DatePicker from the 'from' and 'to' dates of the associated filter already applied.
        /// This prevents any _before_ value selections on 'from' and _after_ value selections on 'to' datepicker.
        /// </summary>
        /// <param name="datePickerCtrl">The datepicker UI control.</param>
        public static void SetFiltersDateBlackOut(object datePickerCtrl)
        {
            if (!(datePickerCtrl is DatePicker datePicker))
            {
                return;
            }

            // Blackouts are added only when both display bounds are set and a filter view model is
            // bound.
            if (datePicker.DisplayDateStart.HasValue &&
                datePicker.DisplayDateEnd.HasValue &&
                GetDatePickerDataContextObject(datePicker) != null)
            {
                FilterMenuItemViewModel viewModel = GetDatePickerDataContextObject(datePicker);

                // Dates before the initial start and after the initial end are blacked out. Each
                // call adds to BlackoutDates again.
                datePicker.BlackoutDates.Add(
                    new CalendarDateRange(DateTime.MinValue, viewModel.InitialStartDate.AddDays(-1)));

                datePicker.BlackoutDates.Add(
                    new CalendarDateRange(FilterMenuItemViewModel.InitialEndDate.AddDays(+1), DateTime.MaxValue));
            }
        }

        /// <summary>
        /// Validates the 'from' and 'to' date fields when changed using datepicker to ensure  'from' date is not less than 'to' date and vice versa.
        /// The applied validation is different dependening on which date type field was changed.
        /// </summary>
        public static void ValidateFiltersDatePickerSelection(object sender, SelectionChangedEventArgs e)
        {
            if (!(sender is DatePicker dp))
                return;

            // The original value is needed to revert, so events with no removed DateTime, such as
            // the first selection, are ignored.
            if (IsDateRangeDatePicker(dp) &&
                GetDatePickerDataContextObject(dp) != null &&
                e != null && HasOriginalValue(e.RemovedItems))
            {
                DateTime original = GetOriginalValue(e.RemovedItems);
                FilterMenuItemViewModel viewModel = GetDatePickerDataContextObject(dp);

                if (IsFromDateChanged(dp))
                {
                    ValidateFromDateChanged(dp, viewModel, original);
                }
                else
                {
                    ValidateToDateChanged(dp, viewModel, original);
                }
            }
        }

        /// <summary>
        /// Check if the sender of the event is from equals or to.
        /// </summary>
        /// <param name="datePicker">Sender of the event.</param>
        /// <returns>True if datepicker is from equals or to.</returns>
        private static bool IsDateRangeDatePicker(DatePicker datePicker)
        {
            return datePicker.Name == FromDatePicker || datePicker.Name == ToDatePicker;
        }

        /// <summary>
        /// Finds the ViewModel bound to the DataPicker that launched the event.
        /// </summary>
        /// <param name="sender">The datepicker launching the event.</param>
        /// <returns>A concrete implementation of FilterMenuItemViewModel or null.</returns>
        public static FilterMenuItemViewModel GetDatePickerDataContextObject(object sender)
        {
            if (!(sender is DatePicker datePicker))
                return null;

            return GetDatePickerDataContextObject(datePicker);
        }

        private static FilterMenuItemViewModel GetDatePickerDataContextObject(DatePicker datePicker)
        {
            return datePicker?.DataContext is FilterMenuItemViewModel viewModel ? viewModel : null;
        }

        /// <summary>
        /// Checks that DateRange selection events contains updated and original value.
        /// </summary>
        /// <param name="removedItems">Removed items property of SelectionChanged Event args.</param>
        /// <returns>True if event contains orginal value.</returns>
        private static bool HasOriginalValue(IList removedItems)
        {
            if (removedItems == null || removedItems.Count == 0)
                return false;

            foreach (object item in removedItems)
            {
                // Every removed item must be a DateTime, because GetOriginalValue casts the first
                // one without checking.
                if (!(item is DateTime))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the original value from DateRange Selection event.
        /// </summary>
        private static DateTime GetOriginalValue(IList removedItesm)
        {
            // The first removed item is the value before the change; HasOriginalValue guarantees
            // it exists and is a DateTime.
            return (DateTime)removedItesm[0];
        }

        /// <summary>
        /// Checks if DateRange selection event is for from date field.
        /// </summary>
        private static bool IsFromDateChanged(DatePicker datePicker)
        {
            return (datePicker.Name == FromDatePicker);
        }

        /// <summary>
        /// Validates misconfigured from date range.
        /// </summary>
        /// <param name="fromDatePicker">Datepicker control</param>
        /// <param name="viewModel">ViewModel of the control</param>
        /// <param name="originalFrom">Original selected value</param>
        private static void ValidateFromDateChanged(DatePicker fromDatePicker, FilterMenuItemViewModel viewModel, DateTime originalFrom)
        {
            // Setting SelectedDate below raises SelectionChanged again. The flag is cleared first,
            // then set only when a revert actually happens, so listeners can tell a revert from a
            // user selection.
            if (viewModel.DatePickerRevert)
            {
                viewModel.DatePickerRevert = false;
            }

            // A from date later than the to date is rolled back to its previous value. Equal dates
            // are allowed.
            if (viewModel.SelectedFromDate > viewModel.SelectedToDate)
            {
                viewModel.DatePickerRevert = true;
                fromDatePicker.SelectedDate = originalFrom;
            }
        }

        /// <summary>
        /// Validates misconfigured to date range.
        /// </summary>
        /// <param name="toDatePicker">Datepicker control</param>
        /// <param name="viewModel">ViewModel of the control</param>
        /// <param name="originalTo">Original selected value</param>
        private static void ValidateToDateChanged(DatePicker toDatePicker, FilterMenuItemViewModel viewModel, DateTime originalTo)
        {
            if (viewModel.DatePickerRevert)
            {
                viewModel.DatePickerRevert = false;
            }

            // A to date earlier than the from date is rolled back. Equal dates are allowed.
            if (viewModel.SelectedToDate < viewModel.SelectedFromDate)
            {
                viewModel.DatePickerRevert = true;
                toDatePicker.SelectedDate = originalTo;
            }
        }
    }
}
