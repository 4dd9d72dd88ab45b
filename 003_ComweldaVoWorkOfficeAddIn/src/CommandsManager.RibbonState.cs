/*
 * Answers the Office ribbon's callbacks for each control ID: its supertip, description, enabled
 * state and visibility. It also loads the add-in's embedded configuration and connects commands to
 * servers on demand. Fixed IDs are answered from localized resources or from explicit rules. Any
 * other ID falls back to a command object fetched with GetCommandByID and passed through
 * SetBaseInterface (and SetActiveFile) before its properties are read. Commands tied to task panes
 * go through GetWTaskpaneControlEnabled, which inspects the active document and its file type. The
 * backstage filter fields BSOpenFilter and _enumBSSaveViewFilter are seeded from None by the
 * enabled callback and read by the visible callback. As a result, the visibility of the filter
 * controls follows whatever filter the enabled queries have set.
 */
using System;
using System.Runtime.InteropServices;
using Com.weldaVo.IWAddinInterfaces;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Work.Integration.Objects;
using System.Text.RegularExpressions;
using weldaVo.Common.Properties;
using Com.weldaVo.iwCommandUtilities;
using System.Xml;
using System.Reflection;
using System.IO;
using weldaVo.Utilities;
using Com.weldaVo.WorkOfficeAddIn.Patcher;

namespace Com.weldaVo.WorkOfficeAddIn
{
    /// <summary>
    /// CommandsManager - manages commands to execute on events
    /// </summary>
    public partial class CommandsManager : StandardOleMarshalObject, IDisposable, IWAddinCommon, IWTaskPanelActionHandler
    {
        #region IWAddinCommon implementation

        /// <summary>Get specified RibbonStringProperty, if not set or not found, return string.Empty</summary>
        /// <param name="ribbonID"></param>
        /// <param name="commandProperty">ie. suppertip/description/ect,. </param>
        /// <returns></returns>
        private string GetCommandProperty(string ribbonID, CommandProperties commandProperty)
        {
            // The empty string is the result in three cases: when no command matches the ID, when
            // the requested property is not mapped below, and when any step throws.
            string propertyValue = string.Empty;

            try
            {
                IWAddinBaseInterface3 objCommand = GetCommandByID(ribbonID, false);
                if (objCommand == null)
                {
                    return propertyValue;
                }

                // The command is passed by reference through SetBaseInterface before any property
                // is read. The enabled and visible callbacks take the same step.
                SetBaseInterface(ref objCommand);

                // Only Supertip, Screentip and Description are mapped. Any other CommandProperties
                // value leaves propertyValue empty.
                switch (commandProperty)
                {
                    case CommandProperties.Supertip:
                        propertyValue = objCommand.Supertip;
                        break;
                    case CommandProperties.Screentip:
                        propertyValue = objCommand.Screentip;
                        break;
                    case CommandProperties.Description:
                        propertyValue = objCommand.Description;
                        break;
                    default:
                        break;
                }
            }
            catch (Exception exception)
            {
                // The exception is logged and swallowed, so callers get the empty string instead
                // of an exception.
                WProdCloudLog.PublishException(ExceptionType.Error, exception, string.Format("GetWControl {0}: id: {1}", commandProperty, ribbonID));
            }

            return propertyValue;
        }

        /// <summary>Returns the supertip for the control specified by RibbonID. Return empty if control is not found.</summary>
        /// <param name="ribbonID">The ribbonID.</param>
        /// <returns>The supertip.</returns>
        public virtual string GetWControlSupertip(string ribbonID)
        {
            // A null or empty ID returns empty without any command lookup.
            if (string.IsNullOrEmpty(ribbonID))
            {
                return string.Empty;
            }

            // Only GetWServers needs an exact, case-insensitive match. The checks that follow are
            // prefix matches, so an ID such as "weldaVo.Versions2" also gets the versions
            // supertip.
            if (string.Compare(ribbonID, "weldaVo.GetWServers", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return LocalizableResources.S_WCONNECT_SUPERTIP;
            }
            if (ribbonID.StartsWith("weldaVo.DocActivities", StringComparison.OrdinalIgnoreCase))
            {
                return LocalizableResources.SUPERTIP_DOCACTIVITIES;
            }
            if (ribbonID.StartsWith("weldaVo.Versions", StringComparison.OrdinalIgnoreCase))
            {
                return LocalizableResources.SUPERTIP_VERSIONS;
            }
            if (ribbonID.StartsWith("weldaVo.ClauseFinder", StringComparison.OrdinalIgnoreCase))
            {
                return LocalizableResources.S_CLAUSE_FINDER_SUPERTIP;
            }
            if (ribbonID.StartsWith("weldaVo.SyncOffline", StringComparison.OrdinalIgnoreCase))
            {
                return LocalizableResources.SUPERTIP_SYNC_OFFLINE;
            }
            if (ribbonID.StartsWith("weldaVo.CopyLink", StringComparison.OrdinalIgnoreCase))
            {
                return LocalizableResources.SUPERTIP_COPY_LINK;
            }
            if (ribbonID.StartsWith("weldaVo.EditProfile", StringComparison.OrdinalIgnoreCase))
            {
                return LocalizableResources.SUPERTIP_EDITPROFILE;
            }
            if (ribbonID.StartsWith("weldaVo.SendWorkSiteLink", StringComparison.OrdinalIgnoreCase))
            {
                return LocalizableResources.SUPERTIP_SENDWORKSITELINK;
            }
            // The pattern accepts WorkSiteSave followed only by digits up to the end, as in
            // "weldaVo.WorkSiteSave" or "weldaVo.WorkSiteSave3". "weldaVo.WorkSiteSaveAsVersion"
            // fails it because of the trailing letters and is caught by the next prefix check.
            if (Regex.IsMatch(ribbonID, @"^weldaVo.WorkSiteSave\d*$", RegexOptions.IgnoreCase))
            {
                return LocalizableResources.SUPERTIP_CHECKINWSDOC;
            }
            if (ribbonID.StartsWith("weldaVo.WorkSiteSaveAsVersion", StringComparison.OrdinalIgnoreCase))
            {
                return LocalizableResources.SUPERTIP_CHECKINNEWVER;
            }

            // Every ID not matched above takes the supertip from its own command object, or empty
            // if there is none.
            return GetCommandProperty(ribbonID, CommandProperties.Supertip);
        }

        /// <summary>Returns the description for the control specified by RibbonID. Return empty if control is not found.</summary>
        /// <param name="ribbonID">The unique WControl identifier.</param>
        /// <returns>The description.</returns>
        public virtual string GetWControlDescription(string ribbonID)
        {
            if (string.IsNullOrEmpty(ribbonID))
            {
                return string.Empty;
            }
            
            // DocActivities reuses its supertip text as its description.
            if (ribbonID.StartsWith("weldaVo.DocActivities", StringComparison.OrdinalIgnoreCase))
            {
                return LocalizableResources.SUPERTIP_DOCACTIVITIES;
            }
            // Unlike the supertip checks, TaskWorkSiteOpen and SyncOffline must match exactly
            // here. "weldaVo.SyncOffline2" therefore falls through to the command's own
            // description.
            if (string.Compare(ribbonID, "weldaVo.TaskWorkSiteOpen", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return LocalizableResources.DESCRIPTION_GODRIVE_OPEN;
            }
            if (string.Compare(ribbonID, "weldaVo.SyncOffline", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return LocalizableResources.DESCRIPTION_SYNC_OFFLINE;
            }

            return GetCommandProperty(ribbonID, CommandProperties.Description);
        }

        /// <summary>Returns the state which specifies whether the control specified by RibbonID is enabled. Return false if control is not found.</summary>
        /// <param name="ribbonID">The ribbonID.</param>
        /// <returns><c>true</c> if the control is enabled, otherwise <c>false</c>.</returns>
        public virtual bool GetWControlEnabled(string ribbonID)
        {
            // An empty ID is reported as disabled, not looked up.
            if (string.IsNullOrEmpty(ribbonID))
            {
                return false;
            }

            //Do not process if Office Application is not visible
            if (!BaseOfficeAppPatcher.IsApplicationVisible(Application))
            {
                // While the Office application is not visible, every control reports disabled
                // without any further checks.
                return false;
            }

            // This starts as true, so an ID that the task-pane check does not claim keeps true
            // unless the switch changes it.
            bool bEnabled = true;
            try
            {
                // Task-pane commands are decided first. When that method claims the ID, its
                // bEnabled value is returned as is and the switch below never runs.
                if (GetWTaskpaneControlEnabled(ribbonID, ref bEnabled))
                {
                    return bEnabled;
                }

                // The backstage filter and browse buttons depend only on server state. These cases
                // also seed the filter fields that GetWControlVisible later reads.
                switch (ribbonID)
                {
                    case "imGrpOpenInfo.FilterTypeAll":
                    case "imGrpOpenInfo.FilterTypeLimit":
                    case "imTopButtons.BrowseFolders":
                    case "imTopButtons.BrowseFavorites":
                        // On the open side, the buttons are disabled when the preferred server is
                        // unreachable, missing, or in offline connection mode.
                        if (!IsServerReachable(ServerMgr.PreferredServer, false, false) || ServerMgr.PreferredServer == null || ServerMgr.PreferredServer.IsConnected == IWEnumConnectionMode.iwOffline)
                        {
                            bEnabled = false;
                            // The filter is set only while it is still None, so a filter that is
                            // already set is kept. The first query picks DisconnectedServer when
                            // the server is unavailable and Recents when it is available.
                            if (BSOpenFilter == IWEnumBackStageViewFilter.IWEnumBackStageViewFilter_None)
                            {
                                BSOpenFilter = IWEnumBackStageViewFilter.IWEnumBackStageViewFilter_DisconnectedServer;
                            }
                        }
                        else
                        {
                            if (BSOpenFilter == IWEnumBackStageViewFilter.IWEnumBackStageViewFilter_None)
                            {
                                BSOpenFilter = IWEnumBackStageViewFilter.IWEnumBackStageViewFilter_Recents;
                            }
                        }
                        return bEnabled;
                    case "imGrpSaveInfo.FilterTypeAll":
                    case "imGrpSaveInfo.FilterTypeLimit":
                    case "imTopSaveButtons.BrowseFolders":
                    case "imTopSaveButtons.BrowseFavorites":
                        // The save side checks reachability only, not the connection mode. Its
                        // first-time defaults are SaveDisconnectedServer or Clients.
                        if (!IsServerReachable(ServerMgr.PreferredServer, false, false))
                        {
                            bEnabled = false;
                            if (_enumBSSaveViewFilter == IWEnumBackStageViewFilter.IWEnumBackStageViewFilter_None)
                            {
                                _enumBSSaveViewFilter = IWEnumBackStageViewFilter.IWEnumBackStageViewFilter_SaveDisconnectedServer;
                            }
                        }
                        else
                        {
                            if (_enumBSSaveViewFilter == IWEnumBackStageViewFilter.IWEnumBackStageViewFilter_None)
                            {
                                _enumBSSaveViewFilter = IWEnumBackStageViewFilter.IWEnumBackStageViewFilter_Clients;
                            }
                        }
                        return bEnabled;
                    default:
                        // For any other ID, an unknown command is treated as enabled (true). This
                        // differs from GetWControlVisible, where an ID without a command ends up
                        // hidden.
                        IWAddinBaseInterface3 objCommand = GetCommandByID(ribbonID, false);
                        if (objCommand == null)
                        {
                            return true;
                        }

                        // The command goes through SetBaseInterface and then SetActiveFile, in
                        // that order, before its Enabled value is read.
                        SetBaseInterface(ref objCommand);
                        SetActiveFile(objCommand);

                        bEnabled = objCommand.Enabled;
                        break;
                }
            }
            catch (Exception exception)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, exception, "GetWControlEnabled: id: " + ribbonID);
                // Any failure during the checks disables the control.
                bEnabled = false;
            }

            return bEnabled;
        }

        /// <summary>
        /// Returns true when the ID belongs to the task-pane commands; only then is bEnabled
        /// decided here. A claimed ID starts as disabled and is enabled only by the checks below.
        /// For an unclaimed ID, bEnabled is left untouched. For example, "weldaVo.Versions" with no
        /// active file returns true with bEnabled false.
        /// </summary>
        private bool GetWTaskpaneControlEnabled(string ribbonID, ref bool bEnabled)
        {
            Log.TraceEnter();
            if (string.IsNullOrEmpty(ribbonID))
            {
                Log.TraceExit("Ribbon ID is empty");
                return false;
            }

            Log.Debug("Ribbon ID: " + ribbonID);

            var bHandled = false;

            //Check if its documents activity and edit profile click
            if (ribbonID.StartsWith("weldaVo.DocActivities", StringComparison.OrdinalIgnoreCase) ||
                ribbonID.StartsWith("weldaVo.EditProfile", StringComparison.OrdinalIgnoreCase) ||
                ribbonID.StartsWith("weldaVo.ManageDocument", StringComparison.OrdinalIgnoreCase) ||
                ribbonID.StartsWith("weldaVo.Versions", StringComparison.OrdinalIgnoreCase) ||
                ribbonID.StartsWith("weldaVo.SyncOffline", StringComparison.OrdinalIgnoreCase) ||
                (ribbonID.StartsWith("weldaVo.ClauseFinder", StringComparison.OrdinalIgnoreCase) && _APPLICATION_NAME.ToLowerInvariant().Contains("word") && IsOptionEnabled("integration", "WordClauseFinder", false)))
            {
                // ClauseFinder is claimed only in Word with the WordClauseFinder option on. In any
                // other case it falls to the caller's default command lookup.
                bHandled = true;
                bEnabled = false;
            }

            if (bHandled)
            {
                // The active document is fetched once and shared by every check below. It may be
                // null, and then only the SyncOffline shortcut can enable anything.
                IWAddinFile wsFile = GetActiveDocumentForView();
                bool bSkipChecks = false;

                // The two shortcuts run only while the preferred server is reachable.
                if (ServerMgr.PreferredServer != null && ServerMgr.PreferredServer.IsReachable)
                {
                    if (ribbonID.StartsWith("weldaVo.SyncOffline", StringComparison.OrdinalIgnoreCase))
                    {
                        // SyncOffline is enabled when the application name is non-empty and does
                        // not contain "visio", or when the active file carries an object. It does
                        // not skip the later checks, but those can only set it true, because it
                        // takes the else branch further down.
                        object wsAppObject = wsFile != null ? wsFile.Object : null;
                        if ((!string.IsNullOrEmpty(ApplicationName) && 
                        !ApplicationName.ToLowerInvariant().Contains("visio")) || wsAppObject != null)
                        {
                            bEnabled = true;
                        }
                    }
                    else if (ribbonID.StartsWith("weldaVo.ClauseFinder", StringComparison.OrdinalIgnoreCase) && wsFile != null)
                    {
                        // ClauseFinder is enabled only outside protected view, and its result ends
                        // here. bSkipChecks keeps the document checks below from changing it.
                        if (!BaseOfficeAppPatcher.IsProtectedViewActivated(Application, wsFile.Object))
                        {
                            bEnabled = true;
                        }
                        bSkipChecks = true;
                    }
                }

                // The document-based checks need an active file whose own server is reachable. If
                // that fails, a claimed ID stays disabled unless a shortcut above enabled it.
                if (!bSkipChecks && wsFile != null && IsServerReachableByFile(wsFile))
                {
                    bool bDispose = false;
                    // The file's cached office document is reused when it exists. Otherwise one is
                    // created through the factory and marked for disposal, so only documents
                    // created here are disposed at the end.
                    IWOfficeDocument wsDoc = (wsFile as IWAddinFileCache)?.CachedOfficeDocument;
                    if (wsDoc == null)
                    {
                        Log.Debug("Document " + wsFile.FullName + " is null, create via factory");
                        bDispose = true;
                        wsDoc = WOfficeDocumentFactory.CreateOfficeDocument(OfficeApplication, wsFile.FullName, true);
                    }
                    // A missing or invisible document leaves the command disabled.
                    if (wsDoc != null && wsDoc.IsVisible)
                    {
                        if (ribbonID.StartsWith("weldaVo.DocActivities", StringComparison.OrdinalIgnoreCase) ||
                            ribbonID.StartsWith("weldaVo.EditProfile", StringComparison.OrdinalIgnoreCase) ||
                            ribbonID.StartsWith("weldaVo.ManageDocument", StringComparison.OrdinalIgnoreCase) ||
                            ribbonID.StartsWith("weldaVo.Versions", StringComparison.OrdinalIgnoreCase))
                        {
                            //resolve file type if not known
                            if (wsFile.FileType == EnumFileType.Unknown)
                            {
                                // The resolved type is stored on wsFile, so the inspection runs
                                // again only while FileType is still Unknown.
                                wsFile.FileType = OfficeFileInspector.GetFileType(Application, wsFile.Object, wsFile.FullName);
                            }

                            Log.Debug($"wsFile.FileType: {wsFile.FileType}");
                            // Only the Online, OUTLOOK, NgcFile, SmartDocument and
                            // CACHED_NON_WELDAVO_DOC types can enable these four commands. Any
                            // other type, including Unknown after inspection, leaves them
                            // disabled.
                            switch (wsFile.FileType)
                            {
                                case EnumFileType.Online:
                                    Log.Debug("Set " + ribbonID + " enabled to true");
                                    bEnabled = true;
                                    // Virtual documents stay disabled for every task pane command,
                                    // even though they are weldaVo documents.
                                    if (wsFile.WDocument.IsVirtual)
                                    {
                                        Log.Debug("Doc is virtual, set " + ribbonID + " enabled to false");
                                        bEnabled = false;
                                    }
                                    else if (ribbonID.StartsWith("weldaVo.EditProfile", StringComparison.OrdinalIgnoreCase) && BaseOfficeAppPatcher.IsProtectedViewActivated(Application, wsFile.Object))
                                    {
                                        Log.Debug("Doc is in protected view, set " + ribbonID + " enabled to false");
                                        bEnabled = false;
                                    }
                                    break;
                                // These types enable every one of the four commands, except that
                                // EditProfile is disabled in protected view.
                                case EnumFileType.OUTLOOK:
                                case EnumFileType.NgcFile:
                                case EnumFileType.SmartDocument:
                                    Log.Debug("Set " + ribbonID + " enabled to true");
                                    bEnabled = true;
                                    if (ribbonID.StartsWith("weldaVo.EditProfile", StringComparison.OrdinalIgnoreCase) &&
                                        BaseOfficeAppPatcher.IsProtectedViewActivated(Application, wsFile.Object))
                                    {
                                        Log.Debug("Doc is in protected view, set " + ribbonID + " enabled to false");
                                        bEnabled = false;
                                    }
                                    break;
                                case EnumFileType.CACHED_NON_WELDAVO_DOC:
                                    // For a cached document that is not an weldaVo one, only
                                    // DocActivities, and EditProfile outside protected view, are
                                    // enabled. Versions and ManageDocument stay disabled.
                                    if (ribbonID.StartsWith("weldaVo.DocActivities", StringComparison.OrdinalIgnoreCase) ||
                                        (ribbonID.StartsWith("weldaVo.EditProfile", StringComparison.OrdinalIgnoreCase) && !BaseOfficeAppPatcher.IsProtectedViewActivated(Application, wsFile.Object)))
                                    {
                                        Log.Debug("Set " + ribbonID + " enabled to true");
                                        bEnabled = true;
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                        else
                        {
                            // The only claimed IDs that reach this branch are SyncOffline and a
                            // ClauseFinder that did not take the shortcut. Either is enabled once
                            // the document is visible.
                            Log.Debug("Set " + ribbonID + " enabled to true");
                            bEnabled = true;
                        }
                    }
                    else
                    {
                        Log.Debug($"Document is null: {wsDoc == null} or is not visible");
                    }

                    // Only a document created by the factory above is disposed. A cached document
                    // is left to its owner.
                    if (bDispose && wsDoc != null)
                    {
                        wsDoc.Dispose();
                    }
                }
            }

            Log.TraceExit($"{ribbonID} handled: {bHandled}, enabled: {bEnabled}");
            // The return value says whether the ID was claimed, not whether it is enabled. The
            // enabled state travels back through bEnabled.
            return bHandled;
        }

        /// <summary>Determines whether the control represented by the RibbonID should be visible or hidden.</summary>
        /// <param name="ribbonID">The unique identifier to the WControl.</param>
        /// <returns><c>true</c> if specific WControl should be visible, otherwise <c>false</c>.</returns>
        public virtual bool GetWControlVisible(string ribbonID)
        {
            // "weldaVo.Local" is always hidden.
            if (string.IsNullOrEmpty(ribbonID) ||
                ribbonID == "weldaVo.Local")
            {
                // An empty ID is hidden without any lookup.
                return false;
            }

            //Do not process if Office Application is not visible
            if (!BaseOfficeAppPatcher.IsApplicationVisible(Application))
            {
                // Every control is hidden while the Office application is not visible.
                return false;
            }

            var bVisible = false;
            if (ribbonID.Equals("weldaVo.GetWServers", StringComparison.OrdinalIgnoreCase) ||
                ribbonID.StartsWith("weldaVo.DocActivities", StringComparison.OrdinalIgnoreCase) ||
                ribbonID.StartsWith("weldaVo.Versions", StringComparison.OrdinalIgnoreCase) ||
                ribbonID.StartsWith("weldaVo.SyncOffline", StringComparison.OrdinalIgnoreCase))
            {
                // These controls are always shown while the application is visible.
                bVisible = true;
            }
            else if (ribbonID.StartsWith("weldaVo.ClauseFinder", StringComparison.OrdinalIgnoreCase) || 
                     ribbonID.StartsWith("weldaVo.GroupResearch", StringComparison.OrdinalIgnoreCase))
            {
                // ClauseFinder and GroupResearch follow the same rule as the enabled check: Word
                // plus the WordClauseFinder option.
                bVisible = _APPLICATION_NAME.ToLowerInvariant().Contains("word") && IsOptionEnabled("integration", "WordClauseFinder", false);
            }
            else if (ribbonID.StartsWith("weldaVo.WorkSiteInsertField", StringComparison.OrdinalIgnoreCase))
            {
                // The insert-field control needs Word and a non-empty iwFirmID common option.
                bVisible = _APPLICATION_NAME.ToLowerInvariant().Contains("word") && !string.IsNullOrEmpty(WOfficeUtil.GetCommonOptionValue("iwFirmID", null));
            }
            else if (ribbonID == "imGrpOpenInfo.SubFilter.HorizontalSeparator" || ribbonID.StartsWith("imGrpOpenInfo.FilterType"))
            {
                // The open filter controls are hidden while BSOpenFilter is Clients or Cache. For
                // None or any other filter they are shown. This branch returns directly.
                return BSOpenFilter != IWEnumBackStageViewFilter.IWEnumBackStageViewFilter_Clients && BSOpenFilter != IWEnumBackStageViewFilter.IWEnumBackStageViewFilter_Cache ? true : false;
            }
            else if (ribbonID == "imGrpSaveInfo.SubFilter.HorizontalSeparator" || ribbonID.StartsWith("imGrpSaveInfo.FilterType"))
            {
                // The same rule applies to the save filter controls, using _enumBSSaveViewFilter.
                return _enumBSSaveViewFilter != IWEnumBackStageViewFilter.IWEnumBackStageViewFilter_Clients && _enumBSSaveViewFilter != IWEnumBackStageViewFilter.IWEnumBackStageViewFilter_Cache ? true : false;
            }
            else
            {
                // The default is visible. The catch below does not reset it, so an exception in
                // this block leaves the control shown. Failures in GetWControlEnabled disable
                // instead.
                bVisible = true;
                try
                {
                    if (ribbonID.Equals("weldaVo.GroupCoauthoring", StringComparison.OrdinalIgnoreCase) ||
                        ribbonID.Equals("weldaVo.WorkSiteSavenSync", StringComparison.OrdinalIgnoreCase))
                    {
                        // In active mode, GroupCoauthoring is hidden unless NgcUtility reports
                        // M365 for desktop as disabled. Both controls are then shown only when the
                        // active cached document is missing or has no Ngc file. Outside active
                        // mode, both fall through to the command lookup.
                        if (IsActiveMode)
                        {
                            if (ribbonID.Equals("weldaVo.GroupCoauthoring", StringComparison.OrdinalIgnoreCase) && !NgcUtility.IsM365ForDesktopDisabled())
                            {
                                return false;
                            }
                            var cachedOfficeDocument = GetActiveCachedDocumentForView();
                            return cachedOfficeDocument?.NgcFile == null;
                        }
                    }

                    if (ribbonID.StartsWith("weldaVo.ManageDocument.Group", StringComparison.OrdinalIgnoreCase))
                    {
                        // The ManageDocument group is hidden when no files are open. Otherwise it
                        // is shown only if the active cached document has a WDocument.
                        if (OfficeApplication.GetFileCount(true) <= 0)
                        {
                            return false;
                        }

                        IWDocument officeDocument = GetActiveCachedDocumentForView()?.WDocument;
                        return officeDocument != null;
                    }

                    // The final answer is true only when a command exists after SetBaseInterface
                    // and SetActiveFile and that command reports Visible.
                    IWAddinBaseInterface3 objCommand = GetCommandByID(ribbonID, false);

                    SetBaseInterface(ref objCommand);
                    SetActiveFile(objCommand);
                    bVisible = (objCommand != null) && objCommand.Visible;
                }
                catch (Exception exception)
                {
                    WProdCloudLog.PublishException(ExceptionType.Error, exception, "id : " + ribbonID);
                }
            }

            return bVisible;
        }

        #endregion

        /// <summary>Loads in common configuration.</summary>
        /// <param name="sCommandConfigFile">The command configuration file.</param>
        public virtual void InitializeCommonConfigManager(string sCommandConfigFile)
        {
            Log.TraceEnter();
            // The application name is given to the config manager before any configuration is
            // loaded.
            g_configMgr.ApplicationName = _APPLICATION_NAME;

            // An existing MiscUtils is kept; one is created only if none exists.
            _miscUtils = _miscUtils ?? new MiscUtils();

            try
            {
                var currentAssembly = Assembly.GetExecutingAssembly();
                string[] resourceNames = currentAssembly.GetManifestResourceNames();
                Log.Debug($"wsEvents == null, CurrentAssembly.Location = {currentAssembly.Location}, resourceNames.count = {resourceNames.Length}");

                //find our resource file
                XmlDocument xDoc = null;
                // Resource names are scanned from last to first, and the first name containing
                // CUSTOMIZABLE_ADDIN_CONFIG_FILE (case-insensitive) wins. If several names match,
                // the one listed last is the one loaded.
                for (int i = resourceNames.Length - 1; i >= 0; i--)
                {
                    if (resourceNames[i].IndexOf(CUSTOMIZABLE_ADDIN_CONFIG_FILE, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        Stream stream = currentAssembly.GetManifestResourceStream(resourceNames[i]);
                        if (stream == null)
                        {
                            // A null stream returns at once. Config retrieval, event setup, server
                            // notification and the exit trace are all skipped.
                            return;
                        }

                        xDoc = new XmlDocument();
                        xDoc.Load(stream);
                        // The stream is closed once the XML is loaded, and the scan stops.
                        stream.Close();
                        break;
                    }
                }

                // If no resource name matched, xDoc is still null and is passed on as is.
                _resConfigMgr.RetrieveConfigInformation(xDoc);

                _wsEvents = (WEvents)_resConfigMgr.GetWSEvents();
                if (_wsEvents != null)
                {
                    // MiscUtils receives the events only when the config manager returned some.
                    _miscUtils.SetWEvents(_wsEvents);
                }

                // Server status notifications are wired only after configuration has loaded
                // without an exception.
                SetupServerChangeNotification();
            }
            catch
            { }
            // The catch above swallows any exception from the loading steps, and execution still
            // reaches this trace. The trace reports zero for a null event list or a null options
            // list.
            Log.TraceExit(string.Format("application : {0}; WEvents count :  {1} ; WOptions count : {2}", _APPLICATION_NAME, _wsEvents != null ? _wsEvents.Count : 0, ServerMgr.Options != null ? ServerMgr.Options.Count : 0));
        }

        /// <summary>Check if option is enabled.</summary>
        /// <param name="optionName">Name of the Option</param>
        /// <param name="optionKey">Key of the Option</param>
        /// <param name="defaultValue">Default Value of the Option</param>
        /// <returns></returns>
        public virtual bool IsOptionEnabled(string optionName, string optionKey, bool defaultValue = false)
        {
            // Options are read from ServerMgr.Options by option name and key. defaultValue is
            // passed to WOptionsManager with them.
            return WOptionsManager.GetOptionValueAsBoolean(ServerMgr.Options, optionName, optionKey, defaultValue);
        }

        /// <summary>Determines whether the add-in is in passive mode.</summary>
        /// <returns>true if passive mode; otherwise, false </returns>
        public bool IsPassiveMode()
        {
            // Passive mode is the "integration"/"PassiveMode" option, which defaults to off.
            return IsOptionEnabled("integration", "PassiveMode", false);
        }

        #region IWAddin protected methods
        /// <summary>
        /// Decides whether a file operation on the active document should be handled. The active
        /// file, or null, is returned through wsFile so callers can reuse it.
        /// </summary>
        protected bool ShouldHandleFileOp(out IWAddinFile wsFile)
        {
            Log.TraceEnter();
            wsFile = null;

            GetActiveDocument4WAddinFile(WOptions, ref wsFile, false);

            bool isActiveDocReadOnly = false;
            // The file's read-only flag is taken into account only when the SaveReadOnlyToweldaVo
            // option is on. Otherwise it counts as false.
            if (wsFile != null && IsOptionEnabled("integration", "SaveReadOnlyToweldaVo", false))
            {
                isActiveDocReadOnly = wsFile.ReadOnly;
            }

            // Not handled when there is no file, or a new file in passive mode, or a saved file
            // with no weldaVo document and no Ngc file that is not treated as read-only. The
            // read-only flag counts only when SaveReadOnlyToweldaVo is on.
            if (wsFile == null ||
                 ((IsPassiveMode() && IsNewFile(wsFile)) ||
                   ((IsNewFile(wsFile) == false && wsFile.WDocument == null) && wsFile.NgcFile == null && isActiveDocReadOnly == false)))
            {
                // Example results: a saved local file with no WDocument, no NgcFile and not
                // read-only returns false. The same file returns true when read-only with the
                // option on. A new file returns true unless passive mode is on.
                Log.TraceExit("return: false");
                return false;
            }

            Log.TraceExit("return: true");
            return true;
        }

        /// <summary>Determines whether it is new file (document has not been saved yet).</summary>
        /// <param name="wsFile">file to check.</param>
        /// <returns>true if file has not being save</returns>
        /// <exception cref="System.ArgumentNullException"></exception>
        private static bool IsNewFile(IWAddinFile wsFile)
        {
            // Throws on null; ShouldHandleFileOp calls this only after checking wsFile.
            if (wsFile == null)
            {
                throw new ArgumentNullException("wsFile");
            }

            // A file counts as new when Name equals FullName, ignoring case, meaning the full name
            // has no folder part. For example, "Document1" matches itself, while a saved
            // "C:\docs\a.docx" does not match "a.docx".
            if (string.Compare(wsFile.Name, wsFile.FullName, StringComparison.OrdinalIgnoreCase) == 0)
            {
                return true;
            }

            return false;
        }
        #endregion

        /// <summary> This function saves the command object in the global cache </summary>
        /// <param name="baseObject">The base object. </param>
        internal void UpdateGlobalCache(IWAddinBaseInterface baseObject)
        {
            // A null command leaves the cache unchanged.
            if (baseObject != null)
            {
                // since ContextItems are deleted before we set the ContextItems, we need to preserve the unit test context item.
                var unitTestContextItem = baseObject.ContextItems.ObjectByName("weldaVo.UnitTest");
                // delete the context items
                baseObject.ContextItems.Clear(KEY_GLOBAL_CACHE);
                // Server notifications are rewired on every update, so the handler follows the
                // current preferred server.
                SetupServerChangeNotification();
                // The application name, the application objects and the server manager are added
                // to ContextItems under fixed keys, which context consumers can look up by name.
                ContextItems.Add("ApplicationName", _APPLICATION_NAME);
                ContextItems.Add("ApplicationObject", Application);
                ContextItems.Add("IntegratedApplication", OfficeApplication);
                ContextItems.Add("weldaVo.ServerMgr", ServerMgr);

                // restore the unit test context item after context item reset
                if (unitTestContextItem != null)
                {
                    // The unit-test item read before the clear is put back only if it existed.
                    ContextItems.Add("weldaVo.UnitTest", unitTestContextItem);
                }
            }
        }

        /// <summary>Sets up the server change notification.</summary>
        internal void SetupServerChangeNotification()
        {
            //Wire up event to Server Status Changed
            try
            {
                // Nothing is rewired while there is no preferred server.
                if (ServerMgr.PreferredServer != null)
                {
                    // The handler is removed from every server and then added to the preferred
                    // one. If the preferred server is among AllServers, repeated calls do not
                    // stack subscriptions.
                    foreach (IWWeldaVoServer iWWeldaVoServer in ServerMgr.AllServers)
                    {
                        iWWeldaVoServer.ServerStatusChanged -= FireChangeEvent;
                    }

                    ServerMgr.PreferredServer.ServerStatusChanged += FireChangeEvent;
                }
            }
            catch (Exception exc)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, exc, "SetupServerChangeNotification Error: " + exc.Message);
            }
        }

        /// <summary>SnapConnects on demand.</summary>
        public void SnapConnectOnDemand()
        {
            // The flag makes the on-demand snap connect run at most once per manager instance.
            if (!_bStartupSnapConnect)
            {
                _bStartupSnapConnect = true;
                // The work runs through OnAction under the "SnapConnectOnDemand" command ID, the
                // same ID that SnapConnect looks up.
                this.OnAction("SnapConnectOnDemand");
            }
        }

        /// <summary>SnapConnects the specified server.</summary>
        /// <param name="server">The server.</param>
        public void SnapConnect(IWWeldaVoServer server)
        {
            // Runs only for a server that is not connected and was not last seen as unreachable.
            if ((server != null) && (!server.Connected) && (server.LastReachableStatus != IWEnumLastReachableStatus.ServerUnreachable))
            {
                IWAddinBaseInterface3 objCommand = GetCommandByID("SnapConnectOnDemand", true);
                if (objCommand == null)
                {
                    return;
                }
                // The command runs without showing its UI.
                objCommand.IsUIVisible = false;
                var requestServer = objCommand as IWRequestServer;

                if (requestServer != null)
                {
                    // The target server is set only when the command implements IWRequestServer.
                    requestServer.weldaVoServer = server;
                }

                SetBaseInterface(ref objCommand, true);

                bool isStartupCommand = false;
                var skipUpdateUI = false;
                // HandleBaseInterface reports success and sets the two flags through ref.
                bool success = HandleBaseInterface(objCommand, ref isStartupCommand, ref skipUpdateUI);
                // The global cache is refreshed whether the command succeeded or not.
                UpdateGlobalCache(objCommand);
                if (success && !isStartupCommand)
                {
                    // The UI update event is raised only on success and only when the command was
                    // not flagged as a startup command.
                    OnUpdateCommandUI?.Invoke(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Has an empty body here; an override in a derived class can supply the behaviour.
        /// </summary>
        public virtual void WNewWorkSiteFile()
        {
        }
    }
}
