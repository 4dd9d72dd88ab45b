/*
 * Supplies the text an Office ribbon asks for by control ID: labels, dynamic menu XML, helper text
 * and screentips, plus two document helpers for printing and the recent-files list.
 * GetWControlLabel resolves a label in a fixed order: the tab ID, then the static open/save
 * lookup, then a long first-match chain of exact and prefix tests, and finally the label of the
 * command registered for that ID. Several branches prefer captions from the server. These come
 * through GetCaptions, which caches them in _captionInfos, and are used only when a preferred
 * server exists and no "weldaVo.UnitTest" context item is registered. GetWControlContent builds
 * menu XML whose buttons call back into GetWControlLabel, GetWControlVisible and OnWorkSiteAction,
 * so IDs written into that XML must match cases handled in the label chain.
 */
using Com.weldaVo.IWAddinInterfaces;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using weldaVo.Common.Properties;

namespace Com.weldaVo.WorkOfficeAddIn
{
    public partial class CommandsManager : StandardOleMarshalObject, IDisposable, IWAddinCommon, IWTaskPanelActionHandler
    {
        /// <summary>
        /// Null or empty IDs give an empty string. Most tests use ordinal, case-insensitive
        /// comparison, but the "imTop…" and "imGrp…" IDs further down are compared with ==, which
        /// is case-sensitive. A label left empty by every branch falls through to the command
        /// lookup at the end.
        /// </summary>
        public virtual string GetWControlLabel(string ribbonID)
        {
            if (string.IsNullOrEmpty(ribbonID))
            {
                return string.Empty;
            }
            string menuLabel;
            if (string.Compare(ribbonID, "weldaVo.TabWorkSite", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // Only the exact string "15.0" selects the upper-case tab caption. Any other
                // value, including null, selects the normal one.
                if (_APP_VERSION == "15.0")
                    menuLabel = LocalizableResources._WELDAVO_UPPER;
                else
                    menuLabel = LocalizableResources._WELDAVO_NORMAL;

                return menuLabel;
            }

            // This lookup runs before the main chain, so any ID it recognizes never reaches the
            // prefix tests below. For example, an ID starting with "weldaVo.WorkSiteSaveAsVersion"
            // gets its label here.
            menuLabel = GetLabelFromOpenSaveRibbons(ribbonID);

            // The helper returns an empty string when it recognizes nothing, so only a real label
            // returns early here.
            if (!string.IsNullOrEmpty(menuLabel))
                return menuLabel;

            // From here the first matching branch wins, so order matters wherever one ID is a
            // prefix of another. A prefix test claims every longer ID that starts with it. For
            // example, "weldaVo.WorkSiteFileX" stops at the WorkSiteFile branch and never reaches
            // later tests.
            if (string.Compare(ribbonID, "weldaVo.GetWServers", StringComparison.OrdinalIgnoreCase) == 0)
            {
                menuLabel = LocalizableResources.LABEL_CONNECT;
            }
            else if (string.Compare(ribbonID, "weldaVo.ConnectWRServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                menuLabel = LocalizableResources.LABEL_CHOOSE_SERVER;
            }
            else if (string.Compare(ribbonID, "weldaVo.WorkOffline", StringComparison.OrdinalIgnoreCase) == 0)
            {
                menuLabel = LocalizableResources.IDS_WORK_OFFLINE;
            }
            else if (string.Compare(ribbonID, "weldaVo.WorkSiteSendLinkLabel", StringComparison.OrdinalIgnoreCase) == 0)
            {
                menuLabel = LocalizableResources.LABEL_SENDASLINK;
            }

            else if (ribbonID.StartsWith("weldaVo.WorkSiteFile", StringComparison.OrdinalIgnoreCase))
            {
                menuLabel = LocalizableResources.CTL_INSERTWORKSITE_FILE;
            }
            else if (ribbonID.StartsWith("weldaVo.SendWorkSiteLink", StringComparison.OrdinalIgnoreCase))
            {
                menuLabel = LocalizableResources.CTL_INSERTWORKSITELINK_CAPTION;
            }

            else if (ribbonID.StartsWith("weldaVo.EditProfile", StringComparison.OrdinalIgnoreCase))
            {
                menuLabel = LocalizableResources.LABEL_PROPERTIES;
            }
            else if (ribbonID.StartsWith("weldaVo.SendWorkSiteCopy", StringComparison.OrdinalIgnoreCase))
            {
                menuLabel = LocalizableResources.LABEL_COPY2;
            }
            else if (string.Compare(ribbonID, "weldaVo.GroupWorkSiteHelp", StringComparison.OrdinalIgnoreCase) == 0)
            {
                menuLabel = LocalizableResources.LABEL_HELP;
            }
            else if (string.Compare(ribbonID, "weldaVo.GroupWorkSiteOptions", StringComparison.OrdinalIgnoreCase) == 0)
            {
                menuLabel = LocalizableResources.LABEL_GROUPOPTIONS;
            }
            else if (string.Compare(ribbonID, "weldaVo.MenuWorkSiteOptions", StringComparison.OrdinalIgnoreCase) == 0)
            {
                menuLabel = LocalizableResources.LABEL_MENUOPTIONS;
            }

            else if (ribbonID.StartsWith("weldaVo.GroupWorkSiteReview2", StringComparison.OrdinalIgnoreCase)
                    || string.Compare(ribbonID, "weldaVo.WorkSiteCompare", StringComparison.OrdinalIgnoreCase) == 0 ||
                    ribbonID.StartsWith("weldaVo.WorkSiteCompareDocuments", StringComparison.OrdinalIgnoreCase))
            {
                menuLabel = LocalizableResources.LABEL_COMPARE;
            }
            else if (ribbonID.StartsWith("weldaVo.WorkSiteCompareMergeDocuments", StringComparison.OrdinalIgnoreCase))
            {
                menuLabel = LocalizableResources.LABEL_COMBINE;
            }
            else if (string.Compare(ribbonID, "weldaVo.GroupWorkSiteMailMerge2", StringComparison.OrdinalIgnoreCase) == 0)
            {
                menuLabel = LocalizableResources.LABEL_MAILINGS;
            }
            else if (string.Compare(ribbonID, "weldaVo.GroupWorkSiteInsert2", StringComparison.OrdinalIgnoreCase) == 0)
            {
                menuLabel = LocalizableResources.LABEL_INSERT;
            }
            else if (string.Compare(ribbonID, "weldaVo.GroupWorkSiteProperties", StringComparison.OrdinalIgnoreCase) == 0)
            {
                menuLabel = LocalizableResources.LABEL_PROPERTIES;
            }
            else if (string.Compare(ribbonID, "weldaVo.GroupConnectionMenu", StringComparison.OrdinalIgnoreCase) == 0)
            {
                menuLabel = LocalizableResources.LABEL_CONNECT;
            }
            else if (ribbonID.StartsWith("InsertWorkSiteLink", StringComparison.OrdinalIgnoreCase))
            {
                menuLabel = LocalizableResources.LABEL_LINK2;
            }
            else if (ribbonID.StartsWith("weldaVo.InsertWorkSiteHyperLink", StringComparison.OrdinalIgnoreCase))
            {
                menuLabel = LocalizableResources.LABEL_HYPERLINK;
            }
            else if (ribbonID.StartsWith("weldaVo.WorkSitePicture", StringComparison.OrdinalIgnoreCase))
            {
                menuLabel = LocalizableResources.LABEL_INSERT_PICTURE;
            }
            else if (ribbonID.StartsWith("weldaVo.ReplaceWorkSiteLinks", StringComparison.OrdinalIgnoreCase))
            {
                menuLabel = LocalizableResources.LABEL_REPLACELINKS;
            }
            else if (ribbonID.StartsWith("weldaVo.EditWorkSiteLinks", StringComparison.OrdinalIgnoreCase))
            {
                menuLabel = LocalizableResources.LABEL_EDITLINKS;
            }
            else if (ribbonID.StartsWith("weldaVo.ImportWorkSiteLinks", StringComparison.OrdinalIgnoreCase))
            {
                menuLabel = LocalizableResources.LABEL_IMPORTLINKS;
            }

            else if (ribbonID.StartsWith("weldaVo.WorkSiteUpgradeDocument", StringComparison.OrdinalIgnoreCase) ||
                ribbonID.StartsWith("weldaVo.FileConversion", StringComparison.OrdinalIgnoreCase))
            {
                menuLabel = LocalizableResources.IDS_CONVERT_LABEL;
            }
            else if (string.Compare(ribbonID, "WorkSiteFileConvertGroup", StringComparison.OrdinalIgnoreCase) == 0)
            {
                menuLabel = LocalizableResources.IDS_CONVERT_GROUP_LABEL;
            }

            else if (ribbonID.StartsWith("weldaVo.DocActivities", StringComparison.OrdinalIgnoreCase))
            {
                menuLabel = LocalizableResources.LABEL_DOCACTIVITIES;
            }
            else if (string.Compare(ribbonID, "weldaVo.ManageDocument.Group", StringComparison.OrdinalIgnoreCase) == 0)
            {
                menuLabel = LocalizableResources.LABEL_MANAGEDOC_GROUP;
            }
            else if (ribbonID.StartsWith("weldaVo.ManageDocument", StringComparison.OrdinalIgnoreCase)
                    && !ribbonID.StartsWith("weldaVo.ManageDocument.Label", StringComparison.OrdinalIgnoreCase))
            {
                menuLabel = LocalizableResources.LABEL_MANAGEDOC;
            }
            else if (ribbonID.StartsWith("weldaVo.ManageDocument.Label", StringComparison.OrdinalIgnoreCase))
            {
                menuLabel = LocalizableResources.LABEL_MANAGEDOC_LABEL;
            }
            else if (ribbonID.StartsWith("weldaVo.Versions", StringComparison.OrdinalIgnoreCase))
            {
                menuLabel = LocalizableResources.LABEL_VERSIONS;
            }
            else if (string.Compare(ribbonID, "weldaVo.SyncOffline", StringComparison.OrdinalIgnoreCase) == 0)
            {
                menuLabel = LocalizableResources.LABEL_SYNC_OFFLINE;
            }

            else if (string.Compare(ribbonID, "weldaVo.GroupCoauthoring", StringComparison.OrdinalIgnoreCase) == 0)
            {
                menuLabel = LocalizableResources.LABEL_COAUTHORING;
            }
            else if (ribbonID.StartsWith("weldaVo.ClauseFinder", StringComparison.OrdinalIgnoreCase))
            {
                menuLabel = LocalizableResources.LABEL_CLAUSE_FINDER;
            }
            else if (string.Compare(ribbonID, "weldaVo.GroupResearch", StringComparison.OrdinalIgnoreCase) == 0)
            {
                menuLabel = LocalizableResources.LABEL_RESEARCH;
            }
            else if (string.Compare(ribbonID, "weldaVo.WorkSiteInsertField", StringComparison.OrdinalIgnoreCase) == 0)
            {
                menuLabel = LocalizableResources.LABEL_INSERTFIELD;
            }
            else if (string.Compare(ribbonID, "weldaVo.GroupWorkSiteMailMerge", StringComparison.OrdinalIgnoreCase) == 0)
            {
                menuLabel = LocalizableResources.CAPTION_IDS_EDIT_MAIN_DOC;
            }

            else if (string.Compare(ribbonID, "weldaVo.WorkSiteSelectDocument", StringComparison.OrdinalIgnoreCase) == 0)
            {
                menuLabel = LocalizableResources.IDS_BTN_SEL_FROM_IMAN;
            }

            else if (string.Compare(ribbonID, "weldaVo.EditLinksToFiles", StringComparison.OrdinalIgnoreCase) == 0)
            {
                menuLabel = LocalizableResources.LABEL_EDITLINKSTOFILES;
            }
            else if (string.Compare(ribbonID, "weldaVo.EditLinksToFiles2", StringComparison.OrdinalIgnoreCase) == 0)
            {
                menuLabel = LocalizableResources.LABEL_EDITLINKSTOFILES;
            }
            else if (ribbonID == "imTopButtons.BrowseDocuments")
            {
                menuLabel = LocalizableResources.BROWSE_DOCUMENTS;

                // Server captions are only used when a preferred server exists and no
                // "weldaVo.UnitTest" context item is registered. Otherwise the localized resource
                // label stands.
                if ((ServerMgr.PreferredServer != null) && (ContextItems.ObjectByName("weldaVo.UnitTest") == null))
                {
                    var caption = GetCaptions();
                    if (caption != null)
                    {
                        // overwrite with server labels if any
                        menuLabel = caption.GetLabelByID(IWEnumCaptionID.lid_weldaVo_Document,
                            LocalizableResources.BROWSE_DOCUMENTS);
                    }
                }
            }
            else if (ribbonID == "imTopButtons.BrowseFolders" ||
                ribbonID == "imTopSaveButtons.BrowseFolders")
            {

                menuLabel = LocalizableResources.BROWSE_FOLDERS;
            }
            else if (ribbonID == "imTopButtons.BrowseMatters" ||
                    ribbonID == "imTopSaveButtons.BrowseMatters")
            {

                // On entry menuLabel is the empty string from the open/save lookup. If the server
                // condition fails, or GetCaptions returns null so the ?. chain yields null, the
                // check below restores the resource label.
                if ((ServerMgr.PreferredServer != null) && (ContextItems.ObjectByName("weldaVo.UnitTest") == null))
                {
                    menuLabel = GetCaptions()?.GetLabelByID(IWEnumCaptionID.lid_weldaVo_Matter, LocalizableResources.BROWSE_MATTERS);
                }

                if (string.IsNullOrEmpty(menuLabel))
                    menuLabel = LocalizableResources.BROWSE_MATTERS;
            }
            else if (ribbonID == "imTopButtons.BrowseFavorites" ||
                    ribbonID == "imTopSaveButtons.BrowseFavorites")
            {
                menuLabel = LocalizableResources.BROWSE_FAVORITES;
            }

            else if (("imGrpOpenInfo" == ribbonID) || ("imGrpSaveInfo" == ribbonID))
            {
                // The open group reads BSOpenFilter and the save group reads
                // _enumBSSaveViewFilter. A None filter is replaced by a default: recent documents
                // for open, the document folder for save. For example, a save group with filter
                // None ends at ENUM_VF_DOCUMENT_FOLDER and gets IDS_FILTER_RECENT_FOLDERS. A
                // filter value with no case below leaves the label empty for the command fallback.
                IWEnumBackStageViewFilter e = ("imGrpOpenInfo" == ribbonID)
                    ? BSOpenFilter
                    : _enumBSSaveViewFilter;

                if (e == IWEnumBackStageViewFilter.IWEnumBackStageViewFilter_None)
                {
                    if ("imGrpOpenInfo" == ribbonID)
                        e = IWEnumBackStageViewFilter.ENUM_VF_RECENT_DOCUMENTS_ALL;
                    else
                        e = IWEnumBackStageViewFilter.ENUM_VF_DOCUMENT_FOLDER;
                }
                switch (e)
                {
                    case IWEnumBackStageViewFilter.ENUM_VF_RECENT_DOCUMENTS_ALL:
                    case IWEnumBackStageViewFilter.ENUM_VF_RECENT_DOCUMENTS_LIMITED:
                    case IWEnumBackStageViewFilter.ENUM_VF_RECENT_DOCUMENTS_LOCAL:
                        // The server caption is tried first, with the resource passed as its
                        // default. An empty or null result still falls back to the resource on the
                        // following lines.
                        if ((ServerMgr.PreferredServer != null) && (ContextItems.ObjectByName("weldaVo.UnitTest") == null))
                        {
                            menuLabel = GetCaptions()?.GetLabelByID(IWEnumCaptionID.lblDocuments, LocalizableResources.IDS_FILTER_RECENT_DOCS);
                        }
                        if (!string.IsNullOrEmpty(menuLabel))
                            break;
                        menuLabel = LocalizableResources.IDS_FILTER_RECENT_DOCS;
                        break;

                    case IWEnumBackStageViewFilter.ENUM_VF_DOCUMENT_FOLDER:
                        menuLabel = LocalizableResources.IDS_FILTER_RECENT_FOLDERS;
                        break;

                    case IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_ALL:
                    case IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_LIMITED:
                    case IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_LOCAL:
                        if ((ServerMgr.PreferredServer != null) && (ContextItems.ObjectByName("weldaVo.UnitTest") == null))
                        {
                            menuLabel = GetCaptions()?.GetLabelByID(IWEnumCaptionID.lblWorkList, LocalizableResources.IDS_FILTER_RECENT_MATTERS);
                        }
                        if (!string.IsNullOrEmpty(menuLabel))
                            break;
                        menuLabel = LocalizableResources.IDS_FILTER_RECENT_MATTERS;
                        break;

                    case IWEnumBackStageViewFilter.ENUM_OPEN_VF_FAVORITES:
                        if ((ServerMgr.PreferredServer != null) && (ContextItems.ObjectByName("weldaVo.UnitTest") == null))
                        {
                            menuLabel = GetCaptions()?.GetLabelByID(IWEnumCaptionID.lblFolders, LocalizableResources.IDS_FILTER_MYFAVORITES);
                        }
                        if (!string.IsNullOrEmpty(menuLabel))
                            break;
                        menuLabel = LocalizableResources.IDS_FILTER_MYFAVORITES;
                        break;
                }
            }
            else if (("imGrpOpenInfo.FilterTypeAll" == ribbonID) || ("imGrpSaveInfo.FilterTypeAll" == ribbonID))
            {
                // Unlike the group branch above, None gets no default here. None, the folder
                // filter and favorites match no case, so those IDs fall through to the command
                // lookup.
                IWEnumBackStageViewFilter e =
                    ("imGrpOpenInfo.FilterTypeAll" == ribbonID)
                    ? BSOpenFilter : _enumBSSaveViewFilter;

                // The documents filters always use the resource text. Only the matters filters
                // consult the server, using the lblWorkList caption.
                switch (e)
                {
                    case IWEnumBackStageViewFilter.ENUM_VF_RECENT_DOCUMENTS_ALL:
                    case IWEnumBackStageViewFilter.ENUM_VF_RECENT_DOCUMENTS_LIMITED:
                    case IWEnumBackStageViewFilter.ENUM_VF_RECENT_DOCUMENTS_LOCAL:
                        menuLabel = LocalizableResources.IDS_SUB_FILTER_ALL_RECENT_DOCS;
                        break;

                    case IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_ALL:
                    case IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_LIMITED:
                    case IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_LOCAL:
                        if ((ServerMgr.PreferredServer != null) && (ContextItems.ObjectByName("weldaVo.UnitTest") == null))
                        {
                            menuLabel = GetCaptions()?.GetLabelByID(IWEnumCaptionID.lblWorkList, LocalizableResources.IDS_FILTER_RECENT_MATTERS);
                        }
                        if (!string.IsNullOrEmpty(menuLabel))
                            break;
                        menuLabel = LocalizableResources.IDS_FILTER_RECENT_MATTERS;
                        break;
                }
            }
            else if (("imGrpOpenInfo.FilterTypeLimit" == ribbonID) || ("imGrpSaveInfo.FilterTypeLimit" == ribbonID))
            {
                IWEnumBackStageViewFilter e = ("imGrpOpenInfo.FilterTypeLimit" == ribbonID) ? BSOpenFilter : _enumBSSaveViewFilter;

                // The documents filters get the checked-out label. The matters filters use the
                // server's lblMatters caption, falling back to IDS_SUB_FILTER_MYMATTERS.
                switch (e)
                {
                    case IWEnumBackStageViewFilter.ENUM_VF_RECENT_DOCUMENTS_ALL:
                    case IWEnumBackStageViewFilter.ENUM_VF_RECENT_DOCUMENTS_LIMITED:
                    case IWEnumBackStageViewFilter.ENUM_VF_RECENT_DOCUMENTS_LOCAL:
                        menuLabel = LocalizableResources.IDS_SUB_FILTER_MYCHECKEDOUT;
                        break;

                    case IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_ALL:
                    case IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_LIMITED:
                    case IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_LOCAL:
                        if ((ServerMgr.PreferredServer != null) && (ContextItems.ObjectByName("weldaVo.UnitTest") == null))
                        {
                            menuLabel = GetCaptions()?.GetLabelByID(IWEnumCaptionID.lblMatters, LocalizableResources.IDS_SUB_FILTER_MYMATTERS);
                        }
                        if (!string.IsNullOrEmpty(menuLabel))
                            break;
                        menuLabel = LocalizableResources.IDS_SUB_FILTER_MYMATTERS;
                        break;
                }
            }
            else if (("imGrpOpenInfo.FilterTypeOffline" == ribbonID) || ("imGrpSaveInfo.FilterTypeOffline" == ribbonID))
            {
                menuLabel = LocalizableResources.LABEL_OFFLINE;
            }

            // The last resort is the command registered for this ID. The command is passed through
            // SetBaseInterface before its Label is read. Any exception is logged with the ID, and
            // the label then stays as it was.
            if (string.IsNullOrEmpty(menuLabel))
            {
                try
                {
                    IWAddinBaseInterface3 cmdInterface = GetCommandByID(ribbonID, false);
                    if (cmdInterface != null)
                    {
                        SetBaseInterface(ref cmdInterface, false, false);
                        menuLabel = cmdInterface.Label;
                    }
                }
                catch (Exception exp)
                {
                    WProdCloudLog.PublishException(ExceptionType.Error, exp, "GetWControlLabel : " + ribbonID);
                }
            }

            return menuLabel;
        }

        /// <summary>
        /// The cancel flag is passed by reference to OnFileSaveWithCancellation, so whatever that
        /// call sets reaches the caller. The returned string is used only for the trace log.
        /// </summary>
        public virtual void SaveEditsBeforePrint(bool isDocVisible, ref bool cancel)
        {
            Log.TraceEnter();
            string saved = OnFileSaveWithCancellation(isDocVisible, ref cancel);

            Log.TraceExit("saved locally " + saved);
        }

        // get captions.column labels from server
        private IWCaptionInfos GetCaptions()
        {
            // check if already fetched?
            if (_captionInfos == null)
                _captionInfos = ServerMgr.PreferredServer.Captions;
            return _captionInfos;
        }

           /// <summary>
           /// Static lookup for open/save IDs. It returns an empty string, never null, when nothing
           /// matches. Order matters: the BSWorkSiteSaveAsVersion prefix is tested before the
           /// BSWorkSiteSave prefix, which would otherwise claim it.
           /// </summary>
           private static string GetLabelFromOpenSaveRibbons(string ribbonID)
        {
            string menuLabel = string.Empty;
            if (string.IsNullOrEmpty(ribbonID))
            {
                return menuLabel;
            }

            if (string.Compare(ribbonID, "weldaVo.TaskWorkSiteOpen", StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(ribbonID, "weldaVo.TaskSaveAs", StringComparison.OrdinalIgnoreCase) == 0)
            {
                menuLabel = LocalizableResources.LABEL_GODRIVE;
            }
            else if (string.Compare(ribbonID, "grpBoxWorkSiteSave.RecentMatters", StringComparison.OrdinalIgnoreCase) == 0)
            {
                menuLabel = LocalizableResources.LABEL_NEW_DOCUMENT;
            }
            else if (string.Compare(ribbonID, "weldaVo.OpenSave", StringComparison.OrdinalIgnoreCase) == 0)
            {
                menuLabel = LocalizableResources.LABEL_OPENSAVE;
            }
            else if (string.Compare(ribbonID, "weldaVo.WorkSiteOpen2", StringComparison.OrdinalIgnoreCase) == 0 ||
                Regex.IsMatch(ribbonID, @"^weldaVo.WorkSiteSaveAs\d*$", RegexOptions.IgnoreCase))
            {
                menuLabel = LocalizableResources.LABEL_BROWSE;
            }
            else if (ribbonID.StartsWith("weldaVo.BSWorkSiteOpen", StringComparison.OrdinalIgnoreCase))
            {
	            // A null resource becomes an empty string, which keeps this helper's non-null
	            // result.
	            menuLabel = LocalizableResources.LABEL_IMAN_WORKSITESOPEN ?? "";
            }
            else if (ribbonID.StartsWith("weldaVo.BSWorkSiteSaveAsVersion", StringComparison.OrdinalIgnoreCase))
            {
	            menuLabel = LocalizableResources.LABEL_IMAN_WORKSITESAVEASVER ?? "";
            }
            else if (ribbonID.StartsWith("weldaVo.BSWorkSiteSave", StringComparison.OrdinalIgnoreCase))
            {
	            menuLabel = LocalizableResources.LABEL_IMAN_WORKSITESAVE ?? "";
            }
            else if (ribbonID.StartsWith("weldaVo.WorkSiteSaveAsVersion", StringComparison.OrdinalIgnoreCase))
            {
                menuLabel = LocalizableResources.LABEL_WORKSITESAVEASVER;
            }
            else if (ribbonID.StartsWith("weldaVo.WorkSiteSavenSync", StringComparison.OrdinalIgnoreCase))
            {
                menuLabel = LocalizableResources.LABEL_SAVE_N_SYNC;
            }
            else if (ribbonID.StartsWith("weldaVo.WorkSiteSaveAsFixedFormatDoc", StringComparison.OrdinalIgnoreCase))
            {
                menuLabel = LocalizableResources.IDS_SAVEAS_PDF_2010;
            }
            else if (Regex.IsMatch(ribbonID, @"^weldaVo.WorkSiteSave\d*$", RegexOptions.IgnoreCase))
            {
                menuLabel = LocalizableResources.LABEL_WORKSITESAVE2;
            }
            else if (Regex.IsMatch(ribbonID, @"^weldaVo.WorkSiteOpen\d*$", RegexOptions.IgnoreCase))
            {
                menuLabel = LocalizableResources.LABEL_WORKSITEOPEN2;
            }
            else if (ribbonID.StartsWith("weldaVo.CopyLink", StringComparison.OrdinalIgnoreCase))
            {
                menuLabel = LocalizableResources.LABEL_COPY_LINK;
            }
            return menuLabel;
        }

        /// <summary>
        /// In case of UNC, it wrongly shows up on recent lists
        /// </summary>
        public void DeleteMisplacedFileInRecent(string fileToValidate, string replacementFile)
        {
            if (File.Exists(fileToValidate) == false || File.Exists(replacementFile) == false || string.Compare(Path.GetFileName(fileToValidate), Path.GetFileName(replacementFile), StringComparison.CurrentCultureIgnoreCase) != 0)
                return;

            var parent = Path.GetDirectoryName(fileToValidate);
            var correct = Path.GetDirectoryName(replacementFile);
            if (string.Compare(parent, correct, StringComparison.CurrentCultureIgnoreCase) == 0)
                return; // look good ... :)

            // Trailing backslashes are trimmed from the root because GetDirectoryName returns
            // folders without one. For example, a root of "C:\Docs\" becomes "C:\Docs", which
            // equals the parent of "C:\Docs\a.docx".
            if (string.Compare(SysWorkFolder.DocumentRoot.TrimEnd('\\'), parent, StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                Log.Info("remove misplaced document from '" + fileToValidate + "'");
                OfficeApplication.RemoveFromFileMRU(fileToValidate, false);
            }
        }


        /// <summary>
        /// Only two IDs produce menu XML: the server list and the insert-field menu. Every other
        /// ID, null and empty included, gets an empty string.
        /// </summary>
        public virtual string GetWControlContent(string ribbonID)
        {
            if (string.IsNullOrEmpty(ribbonID))
            {
                return string.Empty;
            }

            if (string.Compare(ribbonID, "weldaVo.GetWServers", StringComparison.OrdinalIgnoreCase) == 0)
            {
                StringBuilder menuString = new StringBuilder(@"<menu xmlns=""http://schemas.microsoft.com/office/2009/07/customui"" >");

                try
                {
                    IWWeldaVoServers availableServer = ServerMgr.AllServers;
                    if (availableServer != null)
                    {
                        // num numbers the button IDs from 1, as in weldaVo.ConnectServerList1,
                        // weldaVo.ConnectServerList2 and so on. idx picks the access key and wraps
                        // modulo the map length, so the server after the last map entry reuses the
                        // first key. Both counters advance only for servers with a display name,
                        // so skipped servers leave no gaps.
                        int num = 1, idx = 0;
                        foreach (IWWeldaVoServer svr in availableServer)
                        {
                            if (!string.IsNullOrEmpty(svr.Display_name))
                            {
                                // put an acket to the server name labe, alt+1 will select the first server then
                                menuString.Append(string.Format("<button id=\"{0}{1}\" label=\"{2}\" onAction=\"OnWorkSiteAction\" ",
                                                            "weldaVo.ConnectServerList", num++,
                                                            "&amp;" + ACCESS_KEY_NUMBER_MAP[idx++ % ACCESS_KEY_NUMBER_MAP.Length].ToString() + " " + svr.Display_name));

                                // A server counts as the current one if its URL or its display
                                // name matches the preferred server's (ignoring case), and then it
                                // gets the connected image. All servers get the blue image when
                                // there is no preferred server.
                                if (ServerMgr.PreferredServer != null)
                                {
                                    if ((string.Compare(ServerMgr.PreferredServer.Url, svr.Url, StringComparison.OrdinalIgnoreCase) == 0) ||
                                        (string.Compare(ServerMgr.PreferredServer.Display_name, svr.Display_name, StringComparison.OrdinalIgnoreCase) == 0))
                                    {
                                        menuString.Append("image=\"Server_Connect\" />");
                                    }
                                    else
                                    {
                                        menuString.Append("image=\"Server_Blue\" />");
                                    }
                                }
                                else
                                {
                                    menuString.Append("image=\"Server_Blue\" />");
                                }
                            }
                        }
                        // The separator depends on the collection count, not on how many buttons
                        // were written. It is added even if every server lacked a display name.
                        if (availableServer.Count > 0)
                            menuString.Append("<menuSeparator id=\"menusep1\" />");
                    }
                }
                catch (Exception exp)
                {

                    // After a failure, the fixed items and the closing tag are still appended, so
                    // the menu keeps its connect and offline entries.
                    WProdCloudLog.PublishException(ExceptionType.Error, exp, "GetWControlContent");
                }
                // These fixed buttons get their labels back from GetWControlLabel, which has exact
                // cases for "weldaVo.ConnectWRServer" and "weldaVo.WorkOffline".
                menuString.Append(@"<button id=""weldaVo.ConnectWRServer"" getLabel =""GetWControlLabel"" onAction=""OnWorkSiteAction"" image=""Browse""/>");
                menuString.Append(@"<menuSeparator id=""menusep2"" />");
                menuString.Append(@"<button id=""weldaVo.WorkOffline"" getLabel =""GetWControlLabel"" getVisible=""GetWControlVisible"" onAction=""OnWorkSiteAction"" image=""Disconnect""/>");

                menuString.Append("</menu>");
                return menuString.ToString();
            }
            if (string.Compare(ribbonID, "weldaVo.WorkSiteInsertField", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return BuildweldaVoField();
            }
            return string.Empty;
        }

        /// <summary>
        /// read the values from weldaVo.ini
        /// </summary>
        private string BuildweldaVoField()
        {
            var fields = new StringBuilder(@"<menu xmlns=""http://schemas.microsoft.com/office/2009/07/customui"" >");

            try
            {
                // Each ?. step yields null if WOptions, the named item or its collection is
                // absent, which leads to the default list below.
                IWOptionKeys iManFields = WOptions?.ItemByName("iManFields")?.OptionNameValueCollection;
                if (iManFields == null || (iManFields != null && iManFields.Count == 0))
                {
                    // populate some defaults option values if ini file is damaged
                    if (iManFields == null)
                    {
                        iManFields = new WOptionKeys();
                    }

                    iManFields.Add("1", "{imProfileDatabase}");
                    iManFields.Add("2", "{imProfileDocNum}");
                    iManFields.Add("3", "{imProfileVersion}");
                    iManFields.Add("4", "{imProfileDescription}");
                    iManFields.Add("5", "{imProfileAuthor}");
                    iManFields.Add("6", "{imProfileOperator}");
                    iManFields.Add("7", "{imProfileCustom1}");
                    iManFields.Add("8", "{imProfileCustom1Description}");
                    iManFields.Add("9", "{imProfileCustom2}");
                    iManFields.Add("10", "{imProfileCustom2Description}");
                }
                for (int idx = 0; idx < iManFields.Count; idx++)
                {
                    IWContextItem option = iManFields.ItemByIndex(idx);
                    if (option != null)
                    {
                        // Braces are stripped to form the field name. For example,
                        // "{imProfileAuthor}" becomes "imProfileAuthor", which gives the button ID
                        // "weldaVo.Field.imProfileAuthor".
                        var fieldName = option.Object.ToString().TrimStart('{').TrimEnd('}');

                        // Continuing the example, "imProfileCustom1Description" becomes
                        // "Custom1Description". That string is both the caption ID and its
                        // default, so without a server caption the button shows
                        // "Custom1Description".
                        var replacedString = fieldName.Replace("imProfile", "");

                        var fieldLabaleDisplay = GetCaptions()?.GetLabelByID(replacedString, replacedString);

                        fields.Append(string.Format("<button id=\"{0}{1}\" label=\"{2}\" onAction=\"OnWorkSiteAction\" />",
                        "weldaVo.Field.", fieldName.ToString(), fieldLabaleDisplay));
                    }
                }
            }
            catch (Exception exp)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, exp, "BuildFields");
            }

            fields.Append(@"</menu>");
            return fields.ToString();
        }

        /// <summary>
        /// Only the file conversion group has helper text. Every other non-empty ID returns an
        /// empty string, and each call is written to the debug log.
        /// </summary>
        public virtual string GetWControlHelperText(string ribbonID)
        {
            if (string.IsNullOrEmpty(ribbonID))
            {
                return string.Empty;
            }

            string ctrHelper = string.Empty;

            if (string.Compare(ribbonID, "WorkSiteFileConvertGroup", StringComparison.OrdinalIgnoreCase) == 0)
            {
                ctrHelper = LocalizableResources.IDS_CONVERT_TEXT;
            }
            Log.Debug("ribbonID : " + ribbonID + ", return : " + ctrHelper);
            return ctrHelper;
        }

        /// <summary>
        /// The server menu has a fixed screentip. Every other ID, null included, is passed to
        /// GetCommandProperty to read the command's Screentip property.
        /// </summary>
        public virtual string GetWControlScreentip(string ribbonID)
        {
            if (string.Compare(ribbonID, "weldaVo.GetWServers", StringComparison.OrdinalIgnoreCase) == 0)
                return LocalizableResources.S_WCONNECT_SCREENTIP;

            return GetCommandProperty(ribbonID, CommandProperties.Screentip);
        }
    }
}
