using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Com.weldaVo.IWAddinInterfaces;
using Com.weldaVo.iwAddinExtension;
using Com.weldaVo.iwAddinObjects;
using Com.weldaVo.WorkOfficeAddIn.Patcher;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;

using weldaVo.Work.Integration.Objects;

namespace Com.weldaVo.WorkOfficeAddIn
{
    /// <summary>
    /// Test automation host application interface.
    /// </summary>
    /// <remarks>
    /// This controller class implements a wrapper of IWCommandsManager. It gives add-in the ability to
    /// control WorkOffice files (open, close, etc...). It doesn't have the ability to controll MS Office.
    /// For example, it can close a doc file but not an active MS Office doc window.
    /// </remarks>
    [ComVisible(true)]
    [Guid("67C8A2DA-C759-4A25-8B2D-26CF6695FCA6")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IWWrapAddinCommon))]
    [SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1402:FileMayOnlyContainASingleClass", Justification = "this class need to implement multiple interface")]
    public class WrapCommandsManager : StandardOleMarshalObject, IWWrapAddinCommon
    {
        /// <summary>
        /// IWAddinCommon command manager.
        /// </summary>
        private readonly CommandsManager wsCmdMgr;

        /// <summary>
        /// Gets or sets a map between task pane enum id and command ID.
        /// </summary>
        private Dictionary<EOfficeTaskPane, string> TaskPaneMap { get; set; }

        /// <summary>
        /// The ribbon which could test QE automation.
        /// </summary>
        public WRibbonBase CalledRibbon { private get; set; }

        /// <summary>
        /// Ribbon controls whose labels and supertips are reported, as "Key:" prefix to command ID.
        /// The key plus its trailing colon forms the prefix of each entry in the joined output, so
        /// renaming a key changes what test scripts receive.
        /// </summary>
        private Dictionary<string, string> RibbonIDs = new Dictionary<string, string>
        {
            { "Connect:", "weldaVo.GetWServers" },
            { "Choose:", "weldaVo.ConnectWRServer" },
            { "Open:", "weldaVo.WorkSiteOpen" },
            { "SaveAs:", "weldaVo.WorkSiteSave" },
            { "SavenSync:", "weldaVo.WorkSiteSavenSync" },
            { "SaveAsVersion:", "weldaVo.WorkSiteSaveAsVersion" },
            { "SaveAsPDF:", "weldaVo.WorkSiteSaveAsFixedFormatDoc" },
            // Coauthoring group
            { "CoAuthInvite:", "weldaVo.CoauthorShare" },
            { "CoAuthUnlock:", "weldaVo.CoauthorUnlock" },
            { "CoAuthSync:", "weldaVo.CoauthorSync" },
            { "CoAuthHistory:", "weldaVo.CoauthorVersionHistory" },
            { "CoAuthFinish:", "weldaVo.CoauthorStop" },
            { "CoAuthDocs:", "weldaVo.CoauthorWorklist" },
            // Insert group
            { "SendLink:", "weldaVo.SendWorkSiteLink2" },
            { "CopyLink:", "weldaVo.CopyLink" },
            { "InsertLink:", "weldaVo.InsertWorkSiteHyperLink2" },
            { "InsertText:", "weldaVo.WorkSiteFile2" },
            { "InsertPicture:", "weldaVo.WorkSitePicture2" },
            { "InsertFooter:", "weldaVo.WorkSiteInsertFooter2" },
            // Review group
            { "Compare:", "weldaVo.WorkSiteCompareDocuments2" },
            { "Combine:", "weldaVo.WorkSiteCompareMergeDocuments2" },
            // Help group
            { "About:", "weldaVo.AboutWorkSiteIntegration" },
            { "Help:", "weldaVo.WorkSiteHelp" },
        };

        /// <summary>
        /// Initializes a new instance of the <see cref="WrapCommandsManager" /> class.
        /// </summary>
        /// <param name="cmdMgr">IWAddinCommon command manager</param>
        public WrapCommandsManager(CommandsManager cmdMgr)
        {
            this.wsCmdMgr = cmdMgr;
            // Task pane enum to command ID. Show, hide, visibility, enabled state and the
            // inspector lookups all go through this map, so an enum value missing here raises
            // ArgumentOutOfRangeException in those methods.
            this.TaskPaneMap = new Dictionary<EOfficeTaskPane, string>
            {
                { EOfficeTaskPane.eTaskPaneBackground, "weldaVo.SyncOffline" },
                { EOfficeTaskPane.eTaskPaneTimeline, "weldaVo.DocActivities2" },
                { EOfficeTaskPane.eTaskPaneProperty, "weldaVo.EditProfile2" },
                { EOfficeTaskPane.eTaskPaneVersionHistory, "weldaVo.Versions2" },
                { EOfficeTaskPane.eTaskPaneLinksToFiles, "weldaVo.EditLinksToFiles2" },
                { EOfficeTaskPane.eTaskPaneWorkOfflineBanner, "weldaVo.LinksToFilesBanner" },
            };
        }

        /// <summary>
        /// Get current work offline option.
        /// </summary>
        /// <returns>Work Offline Options.</returns>
        public IWOptions getWOptions()
        {
            return this.wsCmdMgr.WOptions;
        }

        /// <summary>
        /// check if command is enabled.
        /// </summary>
        /// <param name="id">command ID.</param>
        private void CheckControl(string id)
        {
            // Every command path that calls this refuses to run a control the ribbon reports as
            // disabled, so a disabled control shows up as an exception in the test script rather
            // than as a silent no-op.
            if (!this.wsCmdMgr.GetWControlEnabled(id))
            {
                Log.Error("action is disabled, raise exception");
                throw new InvalidOperationException("Action is disable.");
            }
        }

        /// <summary>
        /// Select the weldaVo tab of Office ribbon.
        /// </summary>
        public void SelectWeldaVoTab()
        {
            Log.TraceEnter("QE Automation", 0);
            wsCmdMgr.ActivateWeldaVoTab("weldaVo.TabWorkSite");
            Log.TraceExit("QE Automation", 0);
        }

        /// <summary>
        /// check command and execute call WRibbonBase method.
        /// </summary>
        /// <param name="id">command ID.</param>
        public void CheckAndExecuteControl(string id)
        {
            Log.TraceEnter("QE Automation (id: " + id + ")", 0);
            CheckControl(id);

            // With no ribbon assigned, the enabled check still runs and can still throw, but
            // nothing is executed and the call returns normally.
            if (this.CalledRibbon != null)
            {
                this.CalledRibbon.OnWorkSiteActionMiddle(id);
            }

            Log.TraceExit("QE Automation", 0);
        }

        /// <summary>
        /// check command and execute call MS menu action.
        /// </summary>
        /// <param name="cmdId">command ID.</param>
        /// <param name="ribbonId">Ribbon ID.</param>
        private void CheckAndExecuteMSControl(string cmdId, string ribbonId)
        {
            Log.TraceEnter("QE Automation (id: " + ribbonId + ")", 0);
            CheckControl(cmdId);

            // The attempt result, refresh flag and out values are required by the call's
            // signature; the results are not read here.
            IWEnumAttemptFileOperation eAttemptResult = default(IWEnumAttemptFileOperation);
            bool bRefresh = false;
            IWAddinFiles wAddinFiles;
            object iMessageStruct = null;
            // The second argument is true here, unlike OpenHelp, InsertFooter, InsertField and
            // WorkOffline, which pass false.
            this.wsCmdMgr.OnMSOfficeAction(ribbonId, true, ref eAttemptResult, out wAddinFiles, out iMessageStruct, ref bRefresh);

            Log.TraceExit("QE Automation", 0);
        }

        #region Connect weldaVo Server

        /// <summary>
        /// Automation, create connection.
        /// </summary>
        public void ConnectToServer()
        {
            this.CheckAndExecuteControl("weldaVo.ConnectWRServer");
        }
        #endregion Connect weldaVo Server

        /// <summary>
        /// Automation, save document to weldaVo.
        /// </summary>
        public void WeldaVoSave()
        {
            this.CheckAndExecuteControl("weldaVo.WorkSiteSave");
        }

        /// <summary>
        /// Automation, save document to weldaVo via backstage.
        /// </summary>
        public void WeldaVoBackstageSaveAs()
        {
            this.CheckAndExecuteControl("weldaVo.BSWorkSiteSave");
        }

        /// <summary>
        /// Automation, save document as a new version to weldaVo.
        /// </summary>
        public void WeldaVoSaveAsVersion()
        {
            this.CheckAndExecuteControl("weldaVo.WorkSiteSaveAsVersion");
        }

        /// <summary>
        /// Automation, save document as a new version to weldaVo via backstage.
        /// </summary>
        public void WeldaVoBackstageSaveAsVersion()
        {
            this.CheckAndExecuteControl("weldaVo.BSWorkSiteSaveAsVersion");
        }

        /// <summary>
        /// Automation, save document as a PDF to weldaVo.
        /// </summary>
        public void WeldaVoSaveAsFixedFormat()
        {
            this.CheckAndExecuteControl("weldaVo.WorkSiteSaveAsFixedFormatDoc");
        }

        /// <summary>
        /// Automation, open document from weldaVo.
        /// </summary>
        public void WeldaVoOpen()
        {
            this.CheckAndExecuteControl("weldaVo.WorkSiteOpen");
        }

        /// <summary>
        /// Automation, open document from weldaVo via backstage.
        /// </summary>
        public void WeldaVoBackstageOpen()
        {
            this.CheckAndExecuteControl("weldaVo.BSWorkSiteOpen");
        }

        /// <summary>
        /// Automation, send link to document for sharing.
        /// </summary>
        public void WeldaVoSendLink()
        {
            this.CheckAndExecuteControl("weldaVo.SendWorkSiteLink2");
        }

        /// <summary>
        /// Automation, copy link to clipboard for insertion in document.
        /// </summary>
        public void WeldaVoCopyLink()
        {
            this.CheckAndExecuteControl("weldaVo.CopyLink");
        }

        /// <summary>
        /// Automation, insert hyperlink to document for insertion in document.
        /// </summary>
        public void WeldaVoInsertLink()
        {
            this.CheckAndExecuteControl("weldaVo.InsertWorkSiteHyperLink2");
        }

        /// <summary>
        /// Automation, insert weldaVo file.
        /// </summary>
        public void WeldaVoWorkSiteFile()
        {
            this.CheckAndExecuteControl("weldaVo.WorkSiteFile2");
        }

        /// <summary>
        /// Automation, insert weldaVo picture.
        /// </summary>
        public void WeldaVoInsertPicture()
        {
            this.CheckAndExecuteControl("weldaVo.WorkSitePicture2");
        }

        /// <summary>
        /// Automation, press buttons in backstage.
        /// </summary>
        /// <param name="buttonId">backstage button ID</param>
        /// <returns>CSV list of object IDs or null for error.</returns>
        public string PressBackstageButton(string buttonId)
        {
            Log.TraceEnter("QE Automation (id: " + buttonId + ")", 0);

            string objectIdsList = String.Empty;
            // "Browse" runs a ribbon command and returns an empty string instead of an object ID
            // list.
            if (buttonId == "Browse")
            {
                CheckAndExecuteControl("weldaVo.WorkSiteOpen2");
                Log.TraceExit("QE Automation", 0);
                return "";
            }
            else
            {
                string ribbonID = "";

                // Any buttonId other than the four names below leaves ribbonID empty, and
                // CheckControl is then called with an empty ID.
                if (buttonId == "Documents")
                {
                    ribbonID = "imTopButtons.BrowseDocuments";
                }
                else if (buttonId == "Folders")
                {
                    ribbonID = "imTopButtons.BrowseFolders";
                }
                else if (buttonId == "Matters")
                {
                    ribbonID = "imTopButtons.BrowseMatters";
                }
                else if (buttonId == "Favorites")
                {
                    ribbonID = "imTopButtons.BrowseFavorites";
                }

                CheckControl(ribbonID);

                // The filter is reset to none before the control action runs, and the same value
                // is then passed to UpdateOpenMenu below.
                this.wsCmdMgr.BSOpenFilter = IWEnumBackStageViewFilter.IWEnumBackStageViewFilter_None;
                IWEnumAttemptFileOperation eAttemptResult = default(IWEnumAttemptFileOperation);
                IWAddinFiles wAddinFiles;
                // Switch context
                object iMessageStruct = null;
                this.wsCmdMgr.OnWBSControlAction(ribbonID, true, ref eAttemptResult, out wAddinFiles, out iMessageStruct);

                // The backstage view is re-bound to the current application context before the
                // menu is rebuilt, and only then are the selected IDs read. This assumes the open
                // menu is a WAddinBackstageView; if it is not, the "as" cast yields null and the
                // next line throws NullReferenceException.
                WAddinBackstageView backstageView = this.wsCmdMgr.GetWSBackstageViewOpenMenu() as WAddinBackstageView;
                backstageView.ContextItems = new WContextItems();
                backstageView.ApplicationName = this.wsCmdMgr.ApplicationName;
                backstageView.IntegratedApplication = this.wsCmdMgr.OfficeApplication as IWIntegratedApplication;
                backstageView.ApplicationObject = this.wsCmdMgr.Application;
                backstageView.UpdateOpenMenu(this.wsCmdMgr.BSOpenFilter);

                objectIdsList = backstageView.GetSelectedObjectIds();
            }
            Log.TraceExit("QE Automation, return: " + objectIdsList, 0);
            return objectIdsList;
        }

        /// <summary>
        /// Automation, switch filter type in Open view in backstage.
        /// </summary>
        /// <param name="buttonId">'all' or 'limit' or 'offline'</param>
        /// <returns>CSV list of object IDs or null for error.</returns>
        public string SelectBackstageFilterType(string buttonId)
        {
            Log.TraceEnter("QE Automation (id: " + buttonId + ")", 0);

            string ribbonID = "";
            bool needRefresh = true;
            if (buttonId == "all")
            {
                ribbonID = "imGrpOpenInfo.FilterTypeAll";
            }
            else if (buttonId == "limit")
            {
                ribbonID = "imGrpOpenInfo.FilterTypeLimit";
                // Choosing "limit" while the limit filter is already active skips the control
                // action, and only the menu rebuild below runs.
                if (this.wsCmdMgr.BSOpenFilter == IWEnumBackStageViewFilter.imBackStageOpenFilterLimit)
                {
                    needRefresh = false;
                }
            }
            else if (buttonId == "offline")
            {
                ribbonID = "imGrpOpenInfo.FilterTypeOffline";
            }
            else
            {
                // Any value other than "all", "limit" or "offline" is rejected before any control
                // check or action.
                throw new ArgumentException("buttonId");
            }

            CheckControl(ribbonID);

            // Switch context
            if (needRefresh)
            {
                IWEnumAttemptFileOperation eAttemptResult = default(IWEnumAttemptFileOperation);
                IWAddinFiles wAddinFiles;
                object iMessageStruct = null;
                this.wsCmdMgr.OnWBSControlAction(ribbonID, true, ref eAttemptResult, out wAddinFiles, out iMessageStruct);
            }

            // Unlike PressBackstageButton, the filter is not reset here. The menu is rebuilt with
            // whatever BSOpenFilter the control action left in place.
            WAddinBackstageView backstageView = this.wsCmdMgr.GetWSBackstageViewOpenMenu() as WAddinBackstageView;
            backstageView.ContextItems = new WContextItems();
            backstageView.ApplicationName = this.wsCmdMgr.ApplicationName;
            backstageView.IntegratedApplication = this.wsCmdMgr.OfficeApplication as IWIntegratedApplication;
            backstageView.ApplicationObject = this.wsCmdMgr.Application;
            backstageView.UpdateOpenMenu(this.wsCmdMgr.BSOpenFilter);

            string objectIdsList = backstageView.GetSelectedObjectIds();
            Log.TraceExit("QE Automation", 0);
            return objectIdsList;
        }

        /// <summary>
        /// Automation, open document or folder in backstage.
        /// </summary>
        /// <param name="documentOrFolderIndex">item index</param>
        public void OpenBackstageItem(string documentOrFolderIndex)
        {
            Log.TraceEnter("QE Automation (index: " + documentOrFolderIndex + ")", 0);

            IWEnumAttemptFileOperation eAttemptResult = default(IWEnumAttemptFileOperation);
            IWAddinFiles wAddinFiles;
            object iMessageStruct = null;
            // The control ID is formed by appending the caller's text directly, so an index "3"
            // gives "grpBoxWOpen.Recent.IMG.Open3". The text is not validated and goes straight
            // into CheckControl.
            string ribbonID = "grpBoxWOpen.Recent.IMG.Open" + documentOrFolderIndex;
            this.CheckControl(ribbonID);
            this.wsCmdMgr.OnWBSControlAction(ribbonID, true, ref eAttemptResult, out wAddinFiles, out iMessageStruct);

            Log.TraceExit("QE Automation", 0);
            return;
        }

        /// <summary>
        /// Automation, refresh items in Open view in backstage.
        /// </summary>
        public void RefreshBackstageItems()
        {
            Log.TraceEnter("QE Automation", 0);
            IWEnumAttemptFileOperation eAttemptResult = default(IWEnumAttemptFileOperation);
            IWAddinFiles wAddinFiles;
            object iMessageStruct = null;
            // Unlike the other backstage actions, this one has no enabled check before it runs.
            this.wsCmdMgr.OnWBSControlAction("imGrpOpenInfo.Reload", true, ref eAttemptResult, out wAddinFiles, out iMessageStruct);

            Log.TraceExit("QE Automation", 0);
            return;
        }

        /// <summary>
        /// Automation, save and sync the document in MS Office to/with the document in EN.
        /// </summary>
        public void SavenSyncToweldaVo()
        {
            this.CheckAndExecuteControl("weldaVo.WorkSiteSavenSync");
        }

        /// <summary>
        /// Automation, open file conversion dialog and upgrade document (.doc).
        /// </summary>
        public void OnUpgradeDocument()
        {
            this.CheckAndExecuteMSControl("weldaVo.FileConversion", "UpgradeDocument");
        }

        /// <summary>
        /// Automation, open file conversion dialog and upgrade document (.ppt).
        /// </summary>
        public void OnUpgradePresentation()
        {
            this.CheckAndExecuteMSControl("weldaVo.FileConversion", "UpgradePresentation");
        }

        /// <summary>
        /// Automation, open file conversion dialog and upgrade document (.xls).
        /// </summary>
        public void OnUpgradeWorkbook()
        {
            this.CheckAndExecuteMSControl("weldaVo.FileConversion", "UpgradeWorkbook");
        }

        /// <summary>
        /// Automation, open "About" dialog.
        /// </summary>
        public void OpenAboutDialog()
        {
            Log.TraceEnter("QE Automation", 0);

            CheckControl("weldaVo.AboutWorkSiteIntegration");

            IWEnumAttemptFileOperation eAttemptResult = default(IWEnumAttemptFileOperation);
            IWAddinFiles wAddinFiles;
            object iMessageStruct = null;
            this.wsCmdMgr.OnCommandAction("weldaVo.AboutWorkSiteIntegration", true, ref eAttemptResult, out wAddinFiles, out iMessageStruct);

            Log.TraceExit("QE Automation", 0);
        }

        /// <summary>
        /// Automation, open "Help" dialog.
        /// </summary>
        public void OpenHelp()
        {
            Log.TraceEnter("QE Automation", 0);

            IWAddinFiles files;
            object obj;
            // No need to refresh, this api is designed for unit test only, unit test need to track result after call this API.
            IWEnumAttemptFileOperation eAttemptResult = IWEnumAttemptFileOperation.NUMMCMAX_ATTEMPT_FILE_OPERATION;
            string commanID = "weldaVo.WorkSiteHelp";
            this.CheckControl(commanID);
            this.wsCmdMgr.OnCommandAction(commanID, false, ref eAttemptResult, out files, out obj);

            Log.TraceExit("QE Automation", 0);
        }

        /// <summary>
        /// Automation, open "insert footer" dialog.
        /// </summary>
        public void InsertFooter()
        {
            Log.TraceEnter("QE Automation", 0);

            IWAddinFiles files;
            object obj;
            // No need to refresh, this api is designed for unit test only, unit test need to track result after call this API.
            IWEnumAttemptFileOperation eAttemptResult = IWEnumAttemptFileOperation.NUMMCMAX_ATTEMPT_FILE_OPERATION;
            string commanID = "weldaVo.WorkSiteInsertFooter";
            this.CheckControl(commanID);
            this.wsCmdMgr.OnCommandAction(commanID, false, ref eAttemptResult, out files, out obj);

            Log.TraceExit("QE Automation", 0);
        }

        /// <summary>
        /// Automation, Insert DataSource Field/Matter Fields/DMS
        /// </summary>
        public void InsertField(string ribbonID)
        {
            Log.TraceEnter("QE Automation", 0);
            IWEnumAttemptFileOperation eAttemptResult = default(IWEnumAttemptFileOperation);
            // Any control ID supplied by the caller is accepted, provided the command manager
            // reports it as enabled.
            CheckControl(ribbonID);
            IWAddinFiles files;
            object obj;
            this.wsCmdMgr.OnCommandAction(ribbonID, false, ref eAttemptResult, out files, out obj);
            Log.TraceExit("QE Automation", 0);
        }

        /// <summary>
        /// Automation, open task pane "Timeline".
        /// </summary>
        public void TimeLine()
        {
            this.CheckAndExecuteControl(this.TaskPaneMap[EOfficeTaskPane.eTaskPaneTimeline]);
        }

        /// <summary>
        /// Automation, open task pane "Properties".
        /// </summary>
        public void Properties()
        {
            this.CheckAndExecuteControl(this.TaskPaneMap[EOfficeTaskPane.eTaskPaneProperty]);
        }

        /// <summary>
        /// Automation, open task pane "Versions".
        /// </summary>
        public void Versions()
        {
            this.CheckAndExecuteControl(this.TaskPaneMap[EOfficeTaskPane.eTaskPaneVersionHistory]);
        }

        /// <summary>
        /// Automation, hide weldaVo panel.
        /// </summary>
        public void HideWeldaVoPanel()
        {
            Log.TraceEnter("QE Automation", 0);

            if (this.CalledRibbon != null)
            {
                this.CalledRibbon.HideActiveDocumentCustomTaskPane();
            }

            Log.TraceExit("QE Automation", 0);
        }

        /// <summary>
        /// Automation, get document web control's html document.
        /// </summary>
        /// <returns>The HTML code behind the curretn document pane.</returns>
        public string GetWeldaVoPaneHTML()
        {
            Log.TraceEnter("QE Automation", 0);

            string sRet = string.Empty;
            // Any missing link, such as no ribbon, no active pane, or a control that is not a
            // DocWebControl, yields an empty string rather than an exception.
            DocWebControl webControl = this.CalledRibbon?.GetActiveDocumentCustomTaskPane()?.Control as DocWebControl;
            if (webControl != null)
            {
                sRet = webControl.GetHtmlDocument();
            }

            Log.TraceExit("QE Automation", 0);
            return sRet;
        }

        public IWOfficeTaskPane GetTaskPane()
        {
            // Returns null when no ribbon has been assigned.
            return this.CalledRibbon?.GetTaskPane();
        }

        /// <summary>
        /// Automation, open task pane "Background".
        /// </summary>
        public void ViewOffline()
        {
            this.CheckAndExecuteControl(this.TaskPaneMap[EOfficeTaskPane.eTaskPaneBackground]);
        }

        /// <summary>
        /// Automation, hide weldaVo panel.
        /// </summary>
        public void HideOffline()
        {
            Log.TraceEnter("QE Automation", 0);

            if (this.CalledRibbon != null)
            {
                this.CalledRibbon.HideCustomTaskPane(this.TaskPaneMap[EOfficeTaskPane.eTaskPaneBackground]);
            }

            Log.TraceExit("QE Automation", 0);
        }

        /// <summary>
        /// Automation, get current doc's default save as extension.
        /// </summary>
        /// <returns>Return doc's default save as extension</returns>
        public string GetDefaultExt()
        {
            Log.TraceEnter("QE Automation", 0);
            object officeApp = this.wsCmdMgr.Application;
            bool forMailMerge = false;
            string[] saveasTypes = null;
            int defaultSaveAsTypePos = 0;
            bool sameCollaboration = true;

            BaseOfficeAppPatcher.GetDocumentSaveAsTypes(officeApp, null, forMailMerge,
                ref saveasTypes, ref defaultSaveAsTypePos,
                ref sameCollaboration);

            // This assumes GetDocumentSaveAsTypes fills the array and returns an in-range
            // position. If the array is left null, this line throws NullReferenceException; if the
            // position is out of range, it throws IndexOutOfRangeException.
            string ret = saveasTypes[defaultSaveAsTypePos];

            Log.TraceExit("QE Automation", 0);
            return ret;
        }

        /// <summary>
        /// Open Compare Documents
        /// </summary>
        public void WeldaVoCompareDocuments()
        {
            CheckAndExecuteControl("weldaVo.WorkSiteCompareDocuments2");
        }

        /// <summary>
        /// Open Compare and Combine Documents
        /// </summary>
        public void WeldaVoCompareAndCombineDocuments()
        {
            CheckAndExecuteControl("weldaVo.WorkSiteCompareMergeDocuments2");
        }

        /// <summary>
        /// Automation, get labels of all ribbon buttons.
        /// </summary>
        /// <returns>labels of all ribbon buttons in string, separated by '|'.</returns>
        public string GetRibbonButtons()
        {
            var buttons = new List<string>();

            foreach (var item in this.RibbonIDs)
            {
                buttons.Add(item.Key + this.wsCmdMgr.GetWControlLabel(item.Value));
            }

            // Task pane buttons and group labels are appended after the RibbonIDs entries in a
            // fixed order, and test scripts reading the '|' list may depend on that order.
            buttons.Add("ViewOffline:" + this.wsCmdMgr.GetWControlLabel(this.TaskPaneMap[EOfficeTaskPane.eTaskPaneBackground]));
            buttons.Add("Timeline:" + this.wsCmdMgr.GetWControlLabel(this.TaskPaneMap[EOfficeTaskPane.eTaskPaneTimeline]));
            buttons.Add("Properties:" + this.wsCmdMgr.GetWControlLabel(this.TaskPaneMap[EOfficeTaskPane.eTaskPaneProperty]));
            buttons.Add("Versions:" + this.wsCmdMgr.GetWControlLabel(this.TaskPaneMap[EOfficeTaskPane.eTaskPaneVersionHistory]));

            buttons.Add("GroupConnect:" + this.wsCmdMgr.GetWControlLabel("weldaVo.GroupConnectionMenu"));
            buttons.Add("GroupFile:" + this.wsCmdMgr.GetWControlLabel("weldaVo.OpenSave"));
            buttons.Add("GroupCoAuth:" + this.wsCmdMgr.GetWControlLabel("weldaVo.GroupCoauthoring"));
            buttons.Add("GroupProperties:" + this.wsCmdMgr.GetWControlLabel("weldaVo.GroupWorkSiteProperties"));
            buttons.Add("GroupInsert:" + this.wsCmdMgr.GetWControlLabel("weldaVo.GroupWorkSiteInsert2"));
            buttons.Add("GroupCompare:" + this.wsCmdMgr.GetWControlLabel("weldaVo.GroupWorkSiteReview2"));
            buttons.Add("GroupHelp:" + this.wsCmdMgr.GetWControlLabel("weldaVo.GroupWorkSiteHelp"));
            buttons.Add("GroupShare:" + this.wsCmdMgr.GetWControlLabel("weldaVo.GroupSendMenu"));
            buttons.Add("GroupShareNGC:" + this.wsCmdMgr.GetWControlLabel("weldaVo.GroupSendMenuNGC"));

            // This gate checks FeatureEnabled, while GetRibbonButtonsTips checks OptionEnabled, so
            // the two lists can differ in whether they include LinksToFiles.
            if (WOfficeSettings.OleLinking.FeatureEnabled)
            {
                buttons.Add("LinksToFiles:" + this.wsCmdMgr.GetWControlLabel(this.TaskPaneMap[EOfficeTaskPane.eTaskPaneLinksToFiles]));
            }

            // The labels are joined without escaping, so a label that itself contains '|' splits
            // into extra fields.
            return string.Join("|", buttons.ToArray());
        }

        /// <summary>
        /// Automation, get supertips of all ribbon buttons.
        /// </summary>
        /// <returns>supertips of all ribbon buttons in string, separated by '|'.</returns>
        public string GetRibbonButtonsTips()
        {
            var tips = new List<string>();

            foreach (var item in this.RibbonIDs)
            {
                tips.Add(item.Key + this.wsCmdMgr.GetWControlSupertip(item.Value));
            }

            tips.Add("ViewOffline:" + this.wsCmdMgr.GetWControlSupertip(this.TaskPaneMap[EOfficeTaskPane.eTaskPaneBackground]));
            tips.Add("Timeline:" + this.wsCmdMgr.GetWControlSupertip(this.TaskPaneMap[EOfficeTaskPane.eTaskPaneTimeline]));
            tips.Add("Properties:" + this.wsCmdMgr.GetWControlSupertip(this.TaskPaneMap[EOfficeTaskPane.eTaskPaneProperty]));
            tips.Add("Versions:" + this.wsCmdMgr.GetWControlSupertip(this.TaskPaneMap[EOfficeTaskPane.eTaskPaneVersionHistory]));

            if (WOfficeSettings.OleLinking.OptionEnabled)
            {
                tips.Add("LinksToFiles:" + this.wsCmdMgr.GetWControlSupertip(this.TaskPaneMap[EOfficeTaskPane.eTaskPaneLinksToFiles]));
            }

            return string.Join("|", tips.ToArray());
        }

        /// <summary>
        /// Automation, show task pane.
        /// </summary>
        /// <param name="ePane">pane enum</param>
        public void ShowTaskPane(EOfficeTaskPane ePane)
        {
            Log.Debug(string.Format("automation: show task pane {0}", ePane), 0);
            // This check only covers the map. The command can still throw from CheckControl if the
            // control is disabled.
            if (!this.TaskPaneMap.ContainsKey(ePane))
            {
                throw new ArgumentOutOfRangeException("ePane");
            }

            this.CheckAndExecuteControl(this.TaskPaneMap[ePane]);
        }

        /// <summary>
        /// Automation, hide task pane.
        /// </summary>
        /// <param name="ePane">pane enum</param>
        public void HideTaskPane(EOfficeTaskPane ePane)
        {
            Log.Debug(string.Format("automation: hide task pane {0}", ePane), 0);
            if (!this.TaskPaneMap.ContainsKey(ePane))
            {
                throw new ArgumentOutOfRangeException("ePane");
            }

            // With no ribbon assigned, this method does nothing after the map check.
            if (this.CalledRibbon != null)
            {
                this.CalledRibbon.HideCustomTaskPane(this.TaskPaneMap[ePane]);
            }
        }

        /// <summary>
        /// Automation, check if the pane is visible.
        /// </summary>
        /// <param name="ePane">pane enum</param>
        /// <returns>True if visible, otherwise false.</returns>
        public bool IsTaskPaneVisible(EOfficeTaskPane ePane)
        {
            if (!this.TaskPaneMap.ContainsKey(ePane))
            {
                throw new ArgumentOutOfRangeException("ePane");
            }

            var pane = this.CalledRibbon?.GetCustomTaskPane(this.TaskPaneMap[ePane]);
            // A missing ribbon or pane counts as not visible rather than an error.
            bool visible = pane != null && pane.Visible;
            Log.Debug(string.Format("automation: task pane {0} {1} visible", ePane, visible ? "is" : "is not"), 0);
            return visible;
        }

        /// <summary>
        /// Automation, check if the pane is enabled.
        /// </summary>
        /// <param name="ePane">pane enum</param>
        /// <returns>True if enabled, otherwise false.</returns>
        public bool IsTaskPaneEnabled(EOfficeTaskPane ePane)
        {
            if (!this.TaskPaneMap.ContainsKey(ePane))
            {
                throw new ArgumentOutOfRangeException("ePane");
            }

            var enabled = this.wsCmdMgr.GetWControlEnabled(this.TaskPaneMap[ePane]);
            Log.Debug(string.Format("automation: task pane {0} is {1}", ePane, enabled ? "enabled" : "disabled"), 0);
            return enabled;
        }

        /// <summary>
        /// Automation, run an action in the pane.
        /// </summary>
        /// <param name="ePane">pane enum</param>
        /// <param name="jsonActionRequest">action request in JSON, could be one of type version and close.</param>
        /// <returns>True if the action is started, otherwise false.</returns>
        public bool RunActionInTaskPane(EOfficeTaskPane ePane, string jsonActionRequest)
        {
            Log.Debug(string.Format("automation: run action in task pane {0}", ePane), 0);
            IWTaskPaneInspector inspector = this.GetTaskPaneInspector(ePane);
            // No inspector, because the pane is hidden, missing, or has none in its control tree,
            // reports false instead of throwing.
            bool ok = inspector != null ? inspector.RunAction(jsonActionRequest) : false;
            Log.Debug(string.Format("action executed: {0}", ok), 0);
            return ok;
        }

        /// <summary>
        /// Automation, check if the action is running in the pane.
        /// </summary>
        /// <param name="ePane">pane enum</param>
        /// <param name="jsonActionRequest">action request in JSON, could be one of type version and close.</param>
        /// <returns>True if the action is running, otherwise false.</returns>
        public bool IsActionRunningInTaskPane(EOfficeTaskPane ePane, string jsonActionRequest)
        {
            Log.Debug(string.Format("automation: check if action is running in task pane {0}", ePane), 0);
            IWTaskPaneInspector inspector = this.GetTaskPaneInspector(ePane);
            bool ok = inspector != null ? inspector.IsActionRunning(jsonActionRequest) : false;
            Log.Debug(string.Format("action running: {0}", ok), 0);
            return ok;
        }

        /// <summary>
        /// Automation, take a snapshot of all visible controls.
        /// </summary>
        /// <param name="ePane">pane enum</param>
        /// <returns>JSON formatted infomation about all visible controls.</returns>
        public string TakeSnapshotInTaskPane(EOfficeTaskPane ePane)
        {
            Log.Debug(string.Format("automation: take a snapshot of visible controls in task pane {0}", ePane), 0);
            IWTaskPaneInspector inspector = this.GetTaskPaneInspector(ePane);
            if (inspector != null)
            {
                var controlSpy = WAutomationControlSpy.CreateInstance(inspector.WindowHandle);
                // The snapshot returns null if the spy cannot be created, but returns an empty
                // string when there is no inspector.
                return controlSpy?.TakeSnapshot();
            }

            return String.Empty;
        }

        /// <summary>
        /// Automation, check if the task pane is busy.
        /// </summary>
        /// <param name="ePane">pane enum</param>
        /// <param name="jsonQueryRequest">query request in JSON</param>
        /// <returns>True if busy, otherwise false.</returns>
        public bool IsTaskPaneBusy(EOfficeTaskPane ePane, string jsonQueryRequest)
        {
            Log.Debug(string.Format("automation: check if task pane {0} is busy", ePane), 0);
            IWTaskPaneInspector inspector = this.GetTaskPaneInspector(ePane);
            bool busy = inspector != null ? inspector.IsBusy(jsonQueryRequest) : false;
            Log.Debug(string.Format("busy: {0}", busy), 0);
            return busy;
        }

        /// <summary>
        /// Automation, select mail merge starting document.
        /// </summary>
        public void SelectMailMergeStartingDocument()
        {
            this.CheckAndExecuteControl("weldaVo.WorkSiteSelectMainDocument");
        }

        /// <summary>
        /// Automation, select mail merge data source.
        /// </summary>
        public void SelectMailMergeDataSource()
        {
            this.CheckAndExecuteControl("weldaVo.WorkSiteSelectDataSource");
        }

        // Get the taskpane inspector for the specified ePane.
        private IWTaskPaneInspector GetTaskPaneInspector(EOfficeTaskPane ePane)
        {
            // An unmapped enum throws here even for the callers that would otherwise return false.
            if (!this.TaskPaneMap.ContainsKey(ePane))
            {
                throw new ArgumentOutOfRangeException("ePane");
            }

            IWTaskPaneInspector inspector = null;
            var pane = this.CalledRibbon?.GetCustomTaskPane(this.TaskPaneMap[ePane]);
            // Hidden panes are treated as not inspectable, so the inspection methods need the pane
            // shown first, for example through ShowTaskPane.
            if (pane == null || !pane.Visible)
            {
                Log.Debug("abort, reason: failed to get pane or pane is not visible", 0);
                return null;
            }

            // inspector may not be the first inspectable pane in the UserControl,
            // search a few levels in the pane.
            Control control = pane.Control;
            // This walks down one branch only. At each level it descends into the first child that
            // is a UserControl, so an inspector under a later sibling, or under a non-UserControl
            // child, is never found. The loop ends when a level has no UserControl child.
            while(control != null)
            {
                inspector = control as IWTaskPaneInspector;
                if (inspector != null)
                {
                    break;
                }

                Control parent = control;
                control = null;
                foreach (Control control2 in parent.Controls)
                {
                    control = control2 as UserControl;
                    if (control != null)
                    {
                        // get the first UserControl which could have children
                        break;
                    }
                }
            }

            return inspector;
        }

        /// <summary>
        /// Automation, get available server list.
        /// </summary>
        /// <returns>Available server lists.</returns>
        public string GetAvailableServers()
        {
            // A missing server manager or server list gives an empty string.
            if (this.wsCmdMgr.ServerMgr?.AllServers == null)
            {
                return string.Empty;
            }

            StringBuilder sbValue = new StringBuilder();
            foreach (IWWeldaVoServer server in this.wsCmdMgr.ServerMgr.AllServers)
            {
                if (sbValue.Length > 0)
                {
                    sbValue.Append(',');
                }

                // Names are comma-joined without escaping, so a display name containing ',' reads
                // as two servers.
                sbValue.Append(server.Display_name);
            }

            return sbValue.ToString();
        }

        /// <summary>
        /// Automation, switch to specific number or name server. 
        /// </summary>
        /// <param name="serverIndexOrName">server index or name.</param>
        /// <returns>Retun true if swithc successful, otherwise false.</returns>
        public bool SwitchServer(object serverIndexOrName)
        {
            // An int is treated as a 1-based index, the same as numeric strings. Any other object
            // type, such as a long, is cast with "as" to null and returns false.
            if (serverIndexOrName is int)
            {
                int idx = (int)serverIndexOrName;
                return this.SwitchtoSeledServer(idx);
            }

            string server = serverIndexOrName as string;
            if (string.IsNullOrEmpty(server))
            {
                return false;
            }

            int i;
            // Numeric text is always taken as an index, so a server whose display name is all
            // digits cannot be selected by name.
            if (int.TryParse(server, out i))
            {
                return this.SwitchtoSeledServer(i);
            }

            var preferredServer = this.wsCmdMgr.ServerMgr?.PreferredServer;
            // Matching the preferred server's name returns true without running any command.
            if (preferredServer != null && string.Compare(preferredServer.Display_name, server, StringComparison.OrdinalIgnoreCase) == 0)
            {
                // user is trying to switch to the same server on which he is already working
                return true;
            }

            // If ServerMgr or AllServers is null, this line throws, unlike GetAvailableServers.
            // Items are 0-based here but the switch uses 1-based indexes, so the item at position
            // 0 maps to "weldaVo.ConnectServerList1".
            for (i = 0; i < this.wsCmdMgr.ServerMgr.AllServers.Count; i++)
            {
                if (string.Compare(
                        this.wsCmdMgr.ServerMgr.AllServers.Item(i).Display_name, 
                        server, 
                        StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return this.SwitchtoSeledServer(i + 1);
                }
            }

            return false;
        }

        /// <summary>
        /// Switch to selected server.
        /// </summary>
        /// <param name="idx">index of the server</param>
        /// <returns>return true if switch successful, otherwise false.</returns>
        private bool SwitchtoSeledServer(int idx)
        {
            // Valid indexes run from 1 to Count. Zero, negative or too-large values return false
            // without running anything.
            if (idx > 0 && idx <= this.wsCmdMgr.ServerMgr.AllServers.Count)
            {
                // Returns true once the command is dispatched. It still throws if the control is
                // disabled, and it returns true without connecting if no ribbon is set.
                this.CheckAndExecuteControl(string.Format("{0}{1}", "weldaVo.ConnectServerList", idx));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Automation, open Work Offline.
        /// </summary>
        public void WorkOffline()
        {
            Log.TraceEnter("QE Automation", 0);

            IWEnumAttemptFileOperation eAttemptResult = default(IWEnumAttemptFileOperation);
            IWAddinFiles wAddinFiles;
            object iMessageStruct = null;
            // No need to refresh, this api is designed for unit test only, unit test need to track result after call this API.
            this.wsCmdMgr.OnCommandAction("weldaVo.WorkOffline", false, ref eAttemptResult, out wAddinFiles, out iMessageStruct);

            Log.TraceExit("QE Automation", 0);
        }

        /// <summary>
        /// Checking connectivity status.
        /// </summary>
        /// <returns>Return status.</returns>
        public string CheckConnectivityStatus()
        {
            Log.TraceEnter("QE Automation", 0);
            // This throws if ServerMgr is null.
            IWWeldaVoServer preferredServer = this.wsCmdMgr.ServerMgr.PreferredServer;
            string status = "Offline";
            // "Online" takes priority over "Available". Having no preferred server, or one that is
            // neither connected nor last marked reachable, reports "Offline".
            if (preferredServer != null && preferredServer.Connected)
            {
                status = "Online";
            }
            else if (preferredServer != null && preferredServer.LastReachableStatus == IWEnumLastReachableStatus.IW_REACH_SERVER_LAST_ONLINE)
            {
                status = "Available";
            }

            Log.TraceExit("QE Automation", 0);
            return status;
        }

        /// <summary>
        /// Changing NGC toggle option..
        /// </summary>       
        public void WeldaVoToggleNgc()
        {
            Log.TraceEnter("QE Automation", 0);
            CheckAndExecuteControl("weldaVo.WorkSiteNgcToggle");
            Log.TraceExit("QE Automation", 0);
        }

        /// <summary>
        /// Changing NGC toggle button image name.
        /// </summary>
        /// <returns>Returns NGC toggle icon name</returns>
        public string GetNgcBtnImageName()
        {
            Log.TraceEnter("QE Automation", 0);
            IWAddinBaseInterface3 eventSender = this.wsCmdMgr.GetCommandByID("weldaVo.WorkSiteNgcToggle", false);
            Log.TraceExit("QE Automation", 0);
            // An unknown command ID gives an empty string rather than null.
            return (eventSender == null) ? string.Empty : eventSender.ImageName;
        }
    }
}
