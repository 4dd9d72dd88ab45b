/*
 * Handles presses on the backstage browse, filter and reload controls by moving the open-view and
 * save-view filters between their ALL, LIMITED and LOCAL variants. It routes file saves to the
 * save manager and counts nested Office event handling under a lock. It also resolves ribbon IDs
 * to command components, which are created once and then reused from the cache that _miscUtils
 * keeps. GetCommandByID looks up the configured events first, then a built-in map of exact IDs and
 * prefixes. OnWBSControlPressed shows the usual order of calls: resolve the component, call
 * SetBaseInterface to set common properties and event handlers, call the component, then
 * invalidate the ribbon. Save and control callbacks log exceptions and do not rethrow them.
 */
using System;
using System.Collections;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Com.weldaVo.IWAddinInterfaces;
using Com.weldaVo.WorkOfficeAddIn.Patcher;
using weldaVo.Common;
using weldaVo.Common.Properties;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using weldaVo.WorkOfficeAddinRes;
using Microsoft.Office.Core;
using Microsoft.Win32;
using Hashtable = System.Collections.Hashtable;
using Regex = System.Text.RegularExpressions.Regex;
using RegexOptions = System.Text.RegularExpressions.RegexOptions;
using Type = System.Type;

namespace Com.weldaVo.WorkOfficeAddIn
{
    public partial class CommandsManager : StandardOleMarshalObject, IWAddinCommon, IDisposable, IWTaskPanelActionHandler
    {
        /// <summary>
        /// Returns true for exactly fifteen backstage control IDs and false for every other ID; for
        /// the handled IDs it also updates BSOpenFilter or _enumBSSaveViewFilter. The result only
        /// says the ID belongs here, not that anything changed. Example: BrowseDocuments with the
        /// server unreachable and BSOpenFilter at RECENT_DOCUMENTS_ALL sets RECENT_DOCUMENTS_LOCAL
        /// and invalidates the ribbon.
        /// </summary>
        private bool IsBSControlHandled(string ribbonControlID)
        {
            bool boolHandled = false;
            if (ribbonControlID == "imTopButtons.BrowseFolders" ||
                ribbonControlID == "imTopButtons.BrowseDocuments" ||
                ribbonControlID == "imTopButtons.BrowseFavorites" ||
                ribbonControlID == "imTopButtons.BrowseMatters" ||
                ribbonControlID == "imGrpOpenInfo.Reload" ||
                ribbonControlID == "imTopSaveButtons.BrowseFavorites" ||
                ribbonControlID == "imTopSaveButtons.BrowseFolders" ||
                ribbonControlID == "imTopSaveButtons.BrowseMatters" ||
                ribbonControlID == "imGrpOpenInfo.FilterTypeAll" ||
                ribbonControlID == "imGrpOpenInfo.FilterTypeLimit" ||
                ribbonControlID == "imGrpOpenInfo.FilterTypeOffline" ||
                ribbonControlID == "imGrpSaveInfo.FilterTypeAll" ||
                ribbonControlID == "imGrpSaveInfo.FilterTypeLimit" ||
                ribbonControlID == "imGrpSaveInfo.FilterTypeOffline" ||
                ribbonControlID == "imGrpSaveInfo.Reload")
            {
                boolHandled = true;
            }

            // Returning here keeps IsServerReachable from being called for IDs this method does
            // not handle.
            if (!boolHandled)
            {
                return false;
            }

            // Reachability is checked once per call, and every branch below uses it to choose
            // between ALL or LIMITED and LOCAL.
            bool boolReachable = IsServerReachable(null, false, false);
            // Set only when a filter actually changes or on Reload, so the ribbon is not
            // invalidated for a press that changes nothing.
            bool boolInvalidateUI = false;
            // Reload always refreshes the current view and invalidates the ribbon, whatever the
            // filter and reachability are.
            if (ribbonControlID == "imGrpOpenInfo.Reload" ||
                ribbonControlID == "imGrpSaveInfo.Reload")
            {
                boolInvalidateUI = true;
                WBSInvalidateCurrentView();
            }
            else if (ribbonControlID == "imTopButtons.BrowseFolders" &&
                BSOpenFilter != IWEnumBackStageViewFilter.ENUM_VF_DOCUMENT_FOLDER)
            {
                // The folder view has no offline variant, so reachability does not matter here.
                boolInvalidateUI = true;
                BSOpenFilter = IWEnumBackStageViewFilter.ENUM_VF_DOCUMENT_FOLDER;
            }
            else if (ribbonControlID == "imTopSaveButtons.BrowseFolders" &&
                _enumBSSaveViewFilter != IWEnumBackStageViewFilter.ENUM_VF_DOCUMENT_FOLDER)
            {
                boolInvalidateUI = true;
                _enumBSSaveViewFilter = IWEnumBackStageViewFilter.ENUM_VF_DOCUMENT_FOLDER;
            }
            else if (ribbonControlID == "imTopButtons.BrowseDocuments")
            {
                // When online, any of the three recent-document filters counts as already showing
                // documents, so a LIMITED or LOCAL choice survives a repeated press. Example:
                // reachable with LIMITED set leaves LIMITED in place. Only a filter outside the
                // documents group switches to ALL.
                if (boolReachable &&
                    BSOpenFilter != IWEnumBackStageViewFilter.ENUM_VF_RECENT_DOCUMENTS_ALL &&
                    BSOpenFilter != IWEnumBackStageViewFilter.ENUM_VF_RECENT_DOCUMENTS_LIMITED &&
                    BSOpenFilter != IWEnumBackStageViewFilter.ENUM_VF_RECENT_DOCUMENTS_LOCAL)
                {
                    boolInvalidateUI = true;
                    BSOpenFilter = IWEnumBackStageViewFilter.ENUM_VF_RECENT_DOCUMENTS_ALL;
                }
                else if (!boolReachable &&
                    BSOpenFilter != IWEnumBackStageViewFilter.ENUM_VF_RECENT_DOCUMENTS_LOCAL)
                {
                    boolInvalidateUI = true;
                    BSOpenFilter = IWEnumBackStageViewFilter.ENUM_VF_RECENT_DOCUMENTS_LOCAL;
                }
            }
            else if (ribbonControlID == "imTopButtons.BrowseMatters" ||
                ribbonControlID == "imTopSaveButtons.BrowseMatters")
            {
                // Works the same way as BrowseDocuments, but each of the two matters buttons reads
                // and writes only its own filter: open or save.
                if (boolReachable &&
                    ribbonControlID == "imTopButtons.BrowseMatters" &&
                    BSOpenFilter != IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_ALL &&
                    BSOpenFilter != IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_LIMITED &&
                    BSOpenFilter != IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_LOCAL)
                {
                    boolInvalidateUI = true;
                    BSOpenFilter = IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_ALL;
                }
                else if (boolReachable &&
                    ribbonControlID == "imTopSaveButtons.BrowseMatters" &&
                    _enumBSSaveViewFilter != IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_ALL &&
                    _enumBSSaveViewFilter != IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_LIMITED &&
                    _enumBSSaveViewFilter != IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_LOCAL)
                {
                    boolInvalidateUI = true;
                    _enumBSSaveViewFilter = IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_ALL;
                }
                else if (!boolReachable &&
                    ribbonControlID == "imTopButtons.BrowseMatters" &&
                    BSOpenFilter != IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_LOCAL)
                {
                    boolInvalidateUI = true;
                    BSOpenFilter = IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_LOCAL;
                }
                else if (!boolReachable &&
                    ribbonControlID == "imTopSaveButtons.BrowseMatters" &&
                    _enumBSSaveViewFilter != IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_LOCAL)
                {
                    boolInvalidateUI = true;
                    _enumBSSaveViewFilter = IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_LOCAL;
                }
            }
            else if (ribbonControlID == "imTopButtons.BrowseFavorites" &&
                BSOpenFilter != IWEnumBackStageViewFilter.ENUM_OPEN_VF_FAVORITES)
            {
                // Favorites also ignore reachability; the open and save buttons each switch only
                // their own filter.
                boolInvalidateUI = true;
                BSOpenFilter = IWEnumBackStageViewFilter.ENUM_OPEN_VF_FAVORITES;
            }
            else if (ribbonControlID == "imTopSaveButtons.BrowseFavorites" &&
                _enumBSSaveViewFilter != IWEnumBackStageViewFilter.ENUM_OPEN_VF_FAVORITES)
            {
                boolInvalidateUI = true;
                _enumBSSaveViewFilter = IWEnumBackStageViewFilter.ENUM_OPEN_VF_FAVORITES;
            }
            else if (ribbonControlID == "imGrpOpenInfo.FilterTypeLimit" ||
                ribbonControlID == "imGrpSaveInfo.FilterTypeLimit")
            {
                // The Limit press on the open view only acts when the current filter is in the
                // documents group or is None. Example: None while reachable becomes
                // RECENT_DOCUMENTS_LIMITED.
                if (ribbonControlID == "imGrpOpenInfo.FilterTypeLimit")
                {
                    if (BSOpenFilter == IWEnumBackStageViewFilter.ENUM_VF_RECENT_DOCUMENTS_ALL ||
                        BSOpenFilter == IWEnumBackStageViewFilter.IWEnumBackStageViewFilter_None ||
                        BSOpenFilter == IWEnumBackStageViewFilter.ENUM_VF_RECENT_DOCUMENTS_LOCAL)
                    {
                        // When offline, an ALL or None filter falls back to LOCAL, and a LOCAL
                        // filter stays as it is without invalidating the ribbon.
                        if (boolReachable)
                        {
                            boolInvalidateUI = true;
                            BSOpenFilter = IWEnumBackStageViewFilter.ENUM_VF_RECENT_DOCUMENTS_LIMITED;
                        }
                        else if (BSOpenFilter != IWEnumBackStageViewFilter.ENUM_VF_RECENT_DOCUMENTS_LOCAL)
                        {
                            boolInvalidateUI = true;
                            BSOpenFilter = IWEnumBackStageViewFilter.ENUM_VF_RECENT_DOCUMENTS_LOCAL;
                        }
                    }
                }

                // This check runs after the documents block above; a filter that block has just
                // changed is no longer a matters value, so at most one of the two blocks takes
                // effect. The else-if that follows belongs to this if, so the save-view branch
                // runs only for imGrpSaveInfo.FilterTypeLimit.
                if (ribbonControlID == "imGrpOpenInfo.FilterTypeLimit")
                {
                    if (BSOpenFilter == IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_ALL ||
                        BSOpenFilter == IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_LOCAL)
                    {
                        if (boolReachable)
                        {
                            boolInvalidateUI = true;
                            BSOpenFilter = IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_LIMITED;
                        }
                        else if (BSOpenFilter != IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_LOCAL)
                        {
                            boolInvalidateUI = true;
                            BSOpenFilter = IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_LOCAL;
                        }
                    }
                }
                else if (ribbonControlID == "imGrpSaveInfo.FilterTypeLimit" &&
                    _enumBSSaveViewFilter != IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_LIMITED)
                {
                    // The save view only offers matters filters, so Limit there means
                    // RECENT_MATTERS_LIMITED when online and RECENT_MATTERS_LOCAL when offline.
                    if (boolReachable)
                    {
                        boolInvalidateUI = true;
                        _enumBSSaveViewFilter = IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_LIMITED;
                    }
                    else if (_enumBSSaveViewFilter != IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_LOCAL)
                    {
                        boolInvalidateUI = true;
                        _enumBSSaveViewFilter = IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_LOCAL;
                    }
                }
            }
            else if (ribbonControlID == "imGrpOpenInfo.FilterTypeOffline")
            {
                // Offline maps ALL or LIMITED to the LOCAL variant of the same group, without
                // checking reachability. Folder, favorites, None and LOCAL filters are left alone.
                if (BSOpenFilter == IWEnumBackStageViewFilter.ENUM_VF_RECENT_DOCUMENTS_ALL ||
                    BSOpenFilter == IWEnumBackStageViewFilter.ENUM_VF_RECENT_DOCUMENTS_LIMITED)
                {
                    boolInvalidateUI = true;
                    BSOpenFilter = IWEnumBackStageViewFilter.ENUM_VF_RECENT_DOCUMENTS_LOCAL;
                }
                else if (BSOpenFilter == IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_ALL ||
                    BSOpenFilter == IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_LIMITED)
                {
                    boolInvalidateUI = true;
                    BSOpenFilter = IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_LOCAL;
                }
            }
            else if (ribbonControlID == "imGrpSaveInfo.FilterTypeOffline" &&
                _enumBSSaveViewFilter != IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_LOCAL)
            {
                // The save view's Offline control always targets the matters local list.
                boolInvalidateUI = true;
                _enumBSSaveViewFilter = IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_LOCAL;
            }
            else if (ribbonControlID == "imGrpOpenInfo.FilterTypeAll")
            {
                // For documents, a LIMITED or LOCAL filter becomes ALL when online. When offline
                // it is set to LOCAL, and the ribbon is invalidated in either case.
                if (BSOpenFilter == IWEnumBackStageViewFilter.ENUM_VF_RECENT_DOCUMENTS_LIMITED ||
                    BSOpenFilter == IWEnumBackStageViewFilter.ENUM_VF_RECENT_DOCUMENTS_LOCAL)
                {
                    boolInvalidateUI = true;
                    if (boolReachable)
                    {
                        BSOpenFilter = IWEnumBackStageViewFilter.ENUM_VF_RECENT_DOCUMENTS_ALL;
                    }
                    else
                    {
                        BSOpenFilter = IWEnumBackStageViewFilter.ENUM_VF_RECENT_DOCUMENTS_LOCAL;
                    }
                }
                else if (BSOpenFilter == IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_LIMITED ||
                    BSOpenFilter == IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_LOCAL)
                {
                    // Matters follow the same rule, but offline a LOCAL filter stays unchanged and
                    // does not trigger an invalidation.
                    if (boolReachable)
                    {
                        boolInvalidateUI = true;
                        BSOpenFilter = IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_ALL;
                    }
                    else if (BSOpenFilter != IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_LOCAL)
                    {
                        boolInvalidateUI = true;
                        BSOpenFilter = IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_LOCAL;
                    }
                }
            }
            else if (ribbonControlID == "imGrpSaveInfo.FilterTypeAll" &&
                _enumBSSaveViewFilter != IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_ALL)
            {
                // The save-view All control skips this block when ALL is already set; otherwise it
                // chooses ALL or LOCAL by reachability.
                if (boolReachable)
                {
                    boolInvalidateUI = true;
                    _enumBSSaveViewFilter = IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_ALL;
                }
                else if (_enumBSSaveViewFilter != IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_LOCAL)
                {
                    boolInvalidateUI = true;
                    _enumBSSaveViewFilter = IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_LOCAL;
                }
            }

            if (boolInvalidateUI)
            {
                // The ribbon may not have been assigned yet, and in that case the filter change is
                // kept without a redraw; invalidating the ribbon makes Office query the control
                // callbacks again.
                _ribbon?.Invalidate();
            }

            return true;
        }

        /// <summary>
        /// Passes a backstage control's ID and pressed state to the backstage view component, then
        /// invalidates the add-in's ribbon controls. Nothing happens when no component can be
        /// resolved. Exceptions are logged with the ID and state and are not rethrown.
        /// </summary>
        public virtual void OnWBSControlPressed(IRibbonControl ribbonControl, bool pressed)
        {
            try
            {
                var wsBaseInterface = GetWSBackstageViewOpenMenu();
                if (wsBaseInterface != null)
                {
                    // SetBaseInterface takes a ref of the base interface type, so the component is
                    // copied into a variable of that type and cast back afterwards. Options are
                    // not fetched for a control press.
                    IWAddinBaseInterface3 wsBaseInterface2 = wsBaseInterface;
                    this.SetBaseInterface(ref wsBaseInterface2, false);
                    wsBaseInterface = wsBaseInterface2 as IWAddinBackstageView;
                    wsBaseInterface.OnControlPressed(ribbonControl.Id, pressed);
                    this.InvalidateweldaVoRibbonControls();
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, $"id : {ribbonControl.Id}, pressed : {pressed}.");
            }
        }

        /// <summary>
        /// Gives callers only the cancel flag; the default-cancellation flag goes into a local and
        /// is discarded.
        /// </summary>
        private string OnFileSaveWithCancellation(bool uiVisible, ref bool cancel)
        {
            bool cancelDefault = false;
            return OnFileSave(uiVisible, ref cancel, ref cancelDefault);
        }

        /// <summary>
        /// Gives callers only the default-cancellation flag; cancel starts as false and its result
        /// is discarded.
        /// </summary>
        private string OnFileSaveWithDefaultCancellation(bool uiVisible, ref bool cancelDefault)
        {
            bool cancel = false;
            return OnFileSave(uiVisible, ref cancel, ref cancelDefault);
        }

        /// <summary>
        /// Checks that a save is allowed, decides whether the add-in should take the file
        /// operation, and passes it to _fileSaveManager. It then raises OnFileUpdated for the saved
        /// document. It returns the manager's result, or an empty string when the save is refused,
        /// not handled, or throws.
        /// </summary>
        private string OnFileSave(bool uiVisible, ref bool cancel, ref bool cancelDefault)
        {
            // cancelDefault is always reset at entry, while cancel keeps the value the caller
            // passed in.
            cancelDefault = false;
            Log.TraceEnter();

            // When saving is not allowed, both flags are set so that neither this add-in's save
            // nor the default save goes ahead.
            if (!BaseOfficeAppPatcher.IsSaveAllowed(this.Application, true))
            {
                Log.TraceExit("no document to save.");
                cancel = true;
                cancelDefault = true;
                return string.Empty;
            }

            IWAddinFile wAddinFile = null;
            try
            {
                // wAddinFile is an out value here, so the finally block can dispose it even when
                // the operation is not handled.
                if (!ShouldHandleFileOp(out wAddinFile))
                {
                    Log.TraceExit();
                    return string.Empty;
                }

                IWDocument savedDoc;
                // savedDoc is non-null only when the manager reports a saved document, and only
                // then are subscribers told about the update.
                string result = _fileSaveManager.HandleOnFileSave(wAddinFile, uiVisible, ref cancel, ref cancelDefault, out savedDoc);
                if (savedDoc != null)
                {
                    if (OnFileUpdated != null)
                    {
                        // Subscribers get the Office object found by the saved file path, along
                        // with the path itself.
                        OnFileUpdated(this, new OfficeDocumentCallbackEventArgs(BaseOfficeAppPatcher.GetOfficeObjectByFileName(this.Application, savedDoc.FilePath), savedDoc.FilePath));
                    }
                }

                Log.TraceExit();
                return result;
            }
            catch (Exception ex)
            {
                // The file name is logged when it is known; the method then falls through to the
                // empty-string return below.
                WProdCloudLog.PublishException(ExceptionType.Error, ex, $"OnFileSave : name : {((wAddinFile != null) ? wAddinFile.FullName : "")}");
            }
            finally
            {
                (wAddinFile as IWAddinFileCache)?.Dispose();
            }

            Log.TraceExit();
            return string.Empty;
        }

        #region Methods that are referenced by other classes within this assembly
        /// <summary>
        /// Increments the nesting depth under _thisLock and returns the new depth. Any depth above
        /// 1 is logged because it means handlers are running inside each other. Each call must be
        /// paired with LeaveOfficeEventHandling.
        /// </summary>
        public int EnterOfficeEventHandling()
        {
            int count = 0;
            lock (_thisLock)
            {
                _cOfficeEventHandling++;

                count = _cOfficeEventHandling;
                if (count > 1)
                {
                    Log.Debug(string.Format("OfficeEventHandling count is {0}.", count));
                }
            }

            return count;
        }

        /// <summary>
        /// Decrements the depth under _thisLock. A negative result is logged but not clamped.
        /// Example: a Leave with no matching Enter moves 0 to -1, and IsInOfficeEventHandling stays
        /// false until two Enter calls bring the depth back to 1.
        /// </summary>
        public int LeaveOfficeEventHandling()
        {
            int count = 0;
            lock (_thisLock)
            {
                _cOfficeEventHandling--;
                count = _cOfficeEventHandling;
            }

            // The check uses the copy taken inside the lock, so the logging happens outside the
            // lock.
            if (count < 0)
            {
                Log.Error(string.Format("Office event handling count is negative ({0})", count));
            }

            return count;
        }

        /// <summary>
        /// True while at least one Enter has not yet been matched by a Leave; the value is read
        /// under the same lock as the counter changes.
        /// </summary>
        public virtual bool IsInOfficeEventHandling()
        {
            bool retVal = false;
            lock (_thisLock)
            {
                retVal = _cOfficeEventHandling > 0;
            }

            return retVal;
        }

        /// <summary>
        /// Returns the shared extensibility object stored in g_objWSExtensibility.
        /// </summary>
        public virtual WAddinCommandExtensibility GetAddinCommandExtensibility()
        {
            return g_objWSExtensibility;
        }

        /// <summary>
        /// Resolves a ribbon ID to a command component that implements IWAddinBaseInterface3. The
        /// configured event definitions are tried first, then a built-in map of exact IDs, then
        /// ordered prefix rules. The component is created only on its first request and taken from
        /// the instance cache after that. Returns null when nothing matches, when the component
        /// lacks the interface, or when anything throws. With showUI set, the first two cases show
        /// a message box.
        /// </summary>
        public virtual IWAddinBaseInterface3 GetCommandByID(string ribbonID, bool showUI = true)
        {
            IWAddinBaseInterface3 wsBaseInterface = null;
            // An empty ID is reported with the same debug message as missing configuration.
            if (_wsEvents == null || string.IsNullOrEmpty(ribbonID))
            {
                Log.Debug("Configuration settings is missing.");
                return wsBaseInterface;
            }

            // A definition in the configuration takes priority over every built-in mapping below.
            IWEvent wsEvent = _wsEvents.ItemByEventId(ribbonID);
            if (wsEvent == null)
            {
                Log.Debug("Cannot find the definition for the command " + ribbonID + " in the configuration settings, continue to lookup in the command id map");
                string strMappedComponent = string.Empty;
                // Exact IDs are compared case-sensitively, unlike the prefix rules, which ignore
                // case.
                switch (ribbonID)
                {
                    case "OnWSConnection":
                        strMappedComponent = "Com.weldaVo.iwAddinExtension.WAddinGetServers";
                        break;
                    case "weldaVo.GetWServers":
                        strMappedComponent = "Com.weldaVo.iwAddinExtension.WAddinGetServers";
                        break;
                    case "weldaVo.WorkOffline":
                        strMappedComponent = "Com.weldaVo.iwAddinExtension.WAddinWorkOffline";
                        break;
                    case "GetWDocumentCaption":
                        strMappedComponent = "Com.weldaVo.iwAddinExtension.WAddinBuildDocCaption";
                        break;
                    case "weldaVo.GetRenderedImage":
                        strMappedComponent = "Com.weldaVo.iwAddinExtension.WAddinGetPreviewImage";
                        break;
                    case "weldaVo.OpenFileFrom":
                        strMappedComponent = "Com.weldaVo.iwAddinExtension.WAddinOpenFileFrom";
                        break;
                    case "weldaVo.SaveFileTo":
                        strMappedComponent = "Com.weldaVo.iwAddinExtension.WAddinSaveFileTo";
                        break;
                    case "weldaVo.BackstageViewOpenMenu":
                        strMappedComponent = "Com.weldaVo.iwAddinExtension.WAddinBackstageView";
                        break;
                    case "OnFileSave":
                        strMappedComponent = "Com.weldaVo.iwAddinExtension.WAddinSaveWSDocument";
                        break;
                    case "OnWSFileClose":
                        strMappedComponent = "Com.weldaVo.iwAddinExtension.WAddinFilehandler";
                        break;
                    case "WRecordFilePrint":
                        strMappedComponent = "Com.weldaVo.iwAddinExtension.WAddinRecordFilePrint";
                        break;
                    case "OnCloseDocument":
                        strMappedComponent = "Com.weldaVo.iwAddinExtension.WAddinCloseFileMgr";
                        break;
                    case "weldaVo.GetAddinFile":
                        strMappedComponent = "Com.weldaVo.iwAddinExtension.WAddinGetAddinFile";
                        break;
                    case "weldaVo.WorkSiteHelp":
                        strMappedComponent = "Com.weldaVo.iwAddinExtension.WAddinHelp";
                        break;
                    case "weldaVo.AboutWorkSiteIntegration":
                        strMappedComponent = "Com.weldaVo.iwAddinExtension.WAddinAbout";
                        break;
                }

                // Prefix rules are tested in order and the first match wins, so their order is
                // part of the mapping. Example: "weldaVo.BSWorkSiteSaveAsVersion" also starts with
                // "weldaVo.BSWorkSiteSave", but it reaches the save-as-version component only
                // because that rule comes first.
                if (string.IsNullOrEmpty(strMappedComponent))
                {
                    // Prefix matching lets numbered or suffixed copies of a control map to the
                    // same component. Example: "weldaVo.ConnectServerList3" maps to the connect
                    // component.
                    if (ribbonID.StartsWith("weldaVo.ConnectServerList", StringComparison.OrdinalIgnoreCase))
                    {
                        strMappedComponent = "Com.weldaVo.iwAddinExtension.WAddinConnect";
                    }
                    else if (ribbonID.StartsWith("weldaVo.WorkSiteSavenSync", StringComparison.OrdinalIgnoreCase))
                    {
                        strMappedComponent = "Com.weldaVo.iwAddinExtension.WAddinSavenSync";
                    }
                    else if (ribbonID.StartsWith("weldaVo.SendWorkSiteLink", StringComparison.OrdinalIgnoreCase))
                    {
                        strMappedComponent = "Com.weldaVo.iwAddinExtension.WAddinSendLink";
                    }
                    else if (ribbonID.StartsWith("weldaVo.InsertWorkSiteHyperLink", StringComparison.OrdinalIgnoreCase))
                    {
                        strMappedComponent = "Com.weldaVo.iwAddinExtension.WAddinInsertHyperLink";
                    }
                    else if (ribbonID.StartsWith("weldaVo.WorkSiteFile", StringComparison.OrdinalIgnoreCase))
                    {
                        strMappedComponent = "Com.weldaVo.iwAddinExtension.WAddinInsertFile";
                    }
                    else if (ribbonID.StartsWith("weldaVo.WorkSiteSaveAsVersion", StringComparison.OrdinalIgnoreCase) ||
                        ribbonID.StartsWith("weldaVo.BSWorkSiteSaveAsVersion", StringComparison.OrdinalIgnoreCase))
                    {
                        strMappedComponent = "Com.weldaVo.iwAddinExtension.WAddinSaveAsNewVersion";
                    }
                    else if (ribbonID.StartsWith("weldaVo.WorkSitePicture", StringComparison.OrdinalIgnoreCase))
                    {
                        strMappedComponent = "Com.weldaVo.iwAddinExtension.WAddinInsertPicture";
                    }
                    else if (ribbonID.StartsWith("weldaVo.SyncOffline", StringComparison.OrdinalIgnoreCase))
                    {
                        strMappedComponent = "Com.weldaVo.iwAddinExtension.WAddinSyncOffline";
                    }
                    else if (ribbonID.StartsWith("weldaVo.EditLinksToFiles", StringComparison.OrdinalIgnoreCase))
                    {
                        strMappedComponent = "Com.weldaVo.iwAddinExtension.WAddinEditLinksToFiles";
                    }
                    else if (ribbonID.StartsWith("weldaVo.WorkSiteUpgradeDocument", StringComparison.OrdinalIgnoreCase) ||
                        ribbonID.StartsWith("weldaVo.FileConversion", StringComparison.OrdinalIgnoreCase))
                    {
                        strMappedComponent = "Com.weldaVo.iwAddinExtension.WAddinFileConversion";
                    }
                    else if (ribbonID.StartsWith("WSSaveDocument", StringComparison.OrdinalIgnoreCase) ||
                        Regex.IsMatch(ribbonID, "^weldaVo.WorkSiteSave\\d*$", RegexOptions.IgnoreCase) ||
                        ribbonID.StartsWith("weldaVo.BSWorkSiteSave", StringComparison.OrdinalIgnoreCase))
                    {
                        // Reached for IDs that start with WSSaveDocument or
                        // weldaVo.BSWorkSiteSave. It is also reached for weldaVo.WorkSiteSave
                        // followed only by digits: weldaVo.WorkSiteSave2 matches here, while
                        // weldaVo.WorkSiteSaveCopy matches nothing.
                        strMappedComponent = "Com.weldaVo.iwAddinExtension.WAddinSaveFileMgr";
                    }
                    else if (ribbonID.StartsWith("FileOpen", StringComparison.OrdinalIgnoreCase) ||
                        Regex.IsMatch(ribbonID, "^weldaVo.WorkSiteOpen\\d*$", RegexOptions.IgnoreCase))
                    {
                        // The anchored pattern allows only digits after weldaVo.WorkSiteOpen; any
                        // ID starting with FileOpen also lands here.
                        strMappedComponent = "Com.weldaVo.iwAddinExtension.WAddinOpenFiles";
                    }
                    else if (ribbonID.StartsWith("weldaVo.EditProfile", StringComparison.OrdinalIgnoreCase))
                    {
                        strMappedComponent = "Com.weldaVo.iwAddinExtension.WAddinEditProfile";
                    }
                    else if (ribbonID.StartsWith("weldaVo.WorkSiteInsertFooter", StringComparison.OrdinalIgnoreCase))
                    {
                        strMappedComponent = "Com.weldaVo.iwAddinExtension.WAddinGetFooter";
                    }
                    else if (ribbonID.StartsWith("weldaVo.WorkSiteCompareDocuments", StringComparison.OrdinalIgnoreCase))
                    {
                        strMappedComponent = "Com.weldaVo.iwAddinExtension.WAddinCompareFiles";
                    }
                    else if (ribbonID.StartsWith("weldaVo.WorkSiteCompareMergeDocuments", StringComparison.OrdinalIgnoreCase))
                    {
                        strMappedComponent = "Com.weldaVo.iwAddinExtension.WAddinCompareMergeFiles";
                    }
                    else if (ribbonID.StartsWith("IWDocumentFromJSONProfile", StringComparison.OrdinalIgnoreCase))
                    {
                        strMappedComponent = "Com.weldaVo.iwAddinExtension.WAddinJSONProfile";
                    }
                    else if (ribbonID.StartsWith("weldaVo.CoauthorShare", StringComparison.OrdinalIgnoreCase))
                    {
                        strMappedComponent = "Com.weldaVo.iwAddinExtension.WAddinCoauthorShare";
                    }
                    else if (ribbonID.StartsWith("weldaVo.CoauthorVersionHistory", StringComparison.OrdinalIgnoreCase))
                    {
                        strMappedComponent = "Com.weldaVo.iwAddinExtension.WAddinCoauthorVersionHistory";
                    }
                    else if (ribbonID.StartsWith("weldaVo.CoauthorWorklist", StringComparison.OrdinalIgnoreCase))
                    {
                        strMappedComponent = "Com.weldaVo.iwAddinExtension.WAddinCoauthorWorklist";
                    }
                    else if (ribbonID.StartsWith("weldaVo.CoauthorStop", StringComparison.OrdinalIgnoreCase))
                    {
                        strMappedComponent = "Com.weldaVo.iwAddinExtension.WAddinCoauthorStop";
                    }
                    else if (ribbonID.StartsWith("weldaVo.CoauthorSync", StringComparison.OrdinalIgnoreCase))
                    {
                        strMappedComponent = "Com.weldaVo.iwAddinExtension.WAddinCoauthorSync";
                    }
                    else if (ribbonID.StartsWith("weldaVo.CoauthorUnlock", StringComparison.OrdinalIgnoreCase))
                    {
                        strMappedComponent = "Com.weldaVo.iwAddinExtension.WAddinCoauthorUnlock";
                    }
                    else if (ribbonID.StartsWith("weldaVo.CoauthorOpen", StringComparison.OrdinalIgnoreCase))
                    {
                        strMappedComponent = "Com.weldaVo.iwAddinExtension.WAddinCoauthorOpen";
                    }
                    else if (ribbonID.StartsWith("weldaVo.CopyLink", StringComparison.OrdinalIgnoreCase))
                    {
                        strMappedComponent = "Com.weldaVo.iwAddinExtension.WAddinCopyLink";
                    }
                    else if (ribbonID.StartsWith("weldaVo.Field.", StringComparison.OrdinalIgnoreCase))
                    {
                        strMappedComponent = "Com.weldaVo.iwAddinExtension.WAddinGetField";
                    }
                    else if (ribbonID.StartsWith("weldaVo.SendReadonlyWorkSiteLink", StringComparison.OrdinalIgnoreCase))
                    {
                        strMappedComponent = "Com.weldaVo.iwAddinExtension.WAddinNgcReadonlySendLink";
                    }
                    else if (ribbonID.StartsWith("weldaVo.SendEditWorkSiteLink", StringComparison.OrdinalIgnoreCase))
                    {
                        strMappedComponent = "Com.weldaVo.iwAddinExtension.WAddinNgcSendLink";
                    }
                    else if (ribbonID.StartsWith("weldaVo.CopyReadonlyLinkNGC", StringComparison.OrdinalIgnoreCase))
                    {
                        strMappedComponent = "Com.weldaVo.iwAddinExtension.WAddinNgcReadonlyCopyLink";
                    }
                    else if (ribbonID.StartsWith("weldaVo.CopyEditLinkNGC", StringComparison.OrdinalIgnoreCase))
                    {
                        strMappedComponent = "Com.weldaVo.iwAddinExtension.WAddinNgcCopyLink";
                    }
                }

                // No configured event and no built-in mapping means no component; the message box
                // appears only when showUI is set.
                if (string.IsNullOrEmpty(strMappedComponent))
                {
                    if (showUI)
                    {
                        iwMessageBox.Show(string.Format(LocalizableResources.ERROR_MISSING_CMD_DEFINITION, ribbonID), LocalizableResources._WELDAVO_NORMAL);
                    }
                    return null;
                }

                // The definition built for a mapped ID exists only for this call and points every
                // mapped component at the same assembly.
                wsEvent = new WEvent
                {
                    AssemblyName = "iwAddinExtension, Culture=neutral, PublicKeyToken=601623aa95e741f5",
                    OnAction = strMappedComponent
                };
            }

            // Any exception from cache access, creation or the message box is swallowed.
            // wsBaseInterface is assigned last, so in that case it stays null.
            try
            {
                // The cache is keyed by the OnAction class name, so every ribbon ID that maps to
                // the same class shares one instance.
                Hashtable objHash = _miscUtils.GetCachedInstance();
                if (objHash == null)
                {
                    return null;
                }

                if (!string.IsNullOrEmpty(wsEvent.OnAction))
                {
                    // A cache miss creates the instance and then reads the table again so the new
                    // entry can be found.
                    if (!objHash.Contains(wsEvent.OnAction))
                    {
                        _miscUtils.CreateInstance(wsEvent.AssemblyName, wsEvent.OnAction, true);
                        objHash = _miscUtils.GetCachedInstance();

                        Log.Debug(string.Format("the component {0} for ribbonID {1} supports IWAddinBaseInterface.", wsEvent.OnAction, ribbonID));
                    }

                    // A cached object that does not implement IWAddinBaseInterface3 gives null
                    // here instead of throwing.
                    wsBaseInterface = objHash[wsEvent.OnAction] as IWAddinBaseInterface3;
                    if (wsBaseInterface == null)
                    {
                        Log.Debug(string.Format("the component {0} for ribbonID {1} can't be supported, due to it does not support IWAddinBaseInterface3.", wsEvent.OnAction, ribbonID));

                        if (showUI)
                        {
                            iwMessageBox.Show(string.Format(LocalizableResources.IDB_UNSUPPORTED_INTERFACE, wsEvent.OnAction), LocalizableResources._WELDAVO_NORMAL);
                        }
                    }
                }

            }
            catch
            {
            }

            return wsBaseInterface;
        }

        /// <summary>
        /// Prepares a resolved component before it runs. It records the active window handle in
        /// ContextItems and applies the common command properties with the given option flags. It
        /// then attaches the success, failure and refresh handlers. A null component is ignored.
        /// </summary>
        internal void SetBaseInterface(ref IWAddinBaseInterface3 wsBaseInterface, bool getOptions = true, bool getCachedOptions = false)
        {
            if (wsBaseInterface == null)
            {
                return;
            }

            ContextItems.Add("ActiveWindowHWnd", OfficeApplication.GetActiveWindowHandle());
            SetCmdCommonProperties(ref wsBaseInterface, getOptions, getCachedOptions);

            // Each handler is removed before it is added, so calling this again on a cached
            // instance leaves exactly one subscription for each event instead of stacking
            // duplicates.
            wsBaseInterface.ExecuteSucceeded -= BaseObject_ExecuteSucceeded;
            wsBaseInterface.ExecuteSucceeded += BaseObject_ExecuteSucceeded;
            wsBaseInterface.ExecuteFailed -= BaseObject_ExecuteFailed;
            wsBaseInterface.ExecuteFailed += BaseObject_ExecuteFailed;
            wsBaseInterface.OnRefresh -= OnStatusChanged;
            wsBaseInterface.OnRefresh += OnStatusChanged;
        }

        /// <summary>
        /// Gives a file-aware component the file it should act on. With no file passed in, the
        /// current file is fetched for the five file-handling interfaces checked below; other
        /// components get nothing.
        /// </summary>
        internal void SetActiveFile(IWAddinBaseInterface3 wsBaseInterface, IWAddinFile addinFile = null)
        {
            if (addinFile == null)
            {
                if (wsBaseInterface is IWAddinFileHandler || wsBaseInterface is IWAddinFooter || wsBaseInterface is IWAddinFilesHandler || wsBaseInterface is IWAddinCloseFile || wsBaseInterface is IWAddinSavenSync)
                {
                    addinFile = GetOrAddWAddinFile(null, string.Empty, false);
                }
            }

            // Only the first matching interface in this order gets ActiveFile. A component that
            // implements several of them has only that first property set.
            if (wsBaseInterface is IWAddinFileHandler)
            {
                ((IWAddinFileHandler)wsBaseInterface).ActiveFile = addinFile;
            }
            else if (wsBaseInterface is IWAddinFooter)
            {
                ((IWAddinFooter)wsBaseInterface).ActiveFile = addinFile;
            }
            else if (wsBaseInterface is IWAddinFilesHandler)
            {
                ((IWAddinFilesHandler)wsBaseInterface).ActiveFile = addinFile;
            }
            else if (wsBaseInterface is IWAddinCloseFile)
            {
                ((IWAddinCloseFile)wsBaseInterface).ActiveFile = addinFile;
            }
            else if (wsBaseInterface is IWAddinSavenSync)
            {
                ((IWAddinSavenSync)wsBaseInterface).ActiveFile = addinFile;
            }
        }

        /// <summary>
        /// Resolves a configured event to whatever object its component creates. There is no
        /// built-in fallback map and no interface check, so callers must test the returned type. An
        /// ID with no configured event leads to an exception inside the try, so the method returns
        /// null.
        /// </summary>
        internal object GetNonStandardCommand(string ribbonID)
        {
            IWEvent wsEvent = _wsEvents.ItemByEventId(ribbonID);
            object component = null;

            try
            {
                Hashtable objHash = _miscUtils.GetCachedInstance();
                if (objHash == null)
                {
                    return null;
                }

                // An event without OnAction returns null, because nothing can be looked up or
                // created for it.
                if (!string.IsNullOrEmpty(wsEvent.OnAction))
                {
                    if (!objHash.Contains(wsEvent.OnAction))
                    {
                        // This uses the same creation-and-cache path as GetCommandByID, so both
                        // methods share instances for the same OnAction class.
                        _miscUtils.CreateInstance(wsEvent.AssemblyName, wsEvent.OnAction, true);
                        objHash = _miscUtils.GetCachedInstance();
                    }

                    component = objHash[wsEvent.OnAction];
                }
            }
            catch
            {
            }

            return component;
        }

        #endregion Methods that are referenced by other classes within this assembly
    }
}
