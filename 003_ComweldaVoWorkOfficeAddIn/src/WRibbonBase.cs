using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Com.weldaVo.IWAddinInterfaces;
using Com.weldaVo.iwCommandUtilities;
using Microsoft.Office.Core;
using Microsoft.Office.Tools;
using System.Windows.Forms;
using weldaVo.Common.Properties;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;

namespace Com.weldaVo.WorkOfficeAddIn
{
    /// <summary>
    /// Base of the hosts' ribbons (Word, Excel, PowerPoint, Visio, Project): the ribbon XML each
    /// host hands to Office from GetCustomUI (a customizable file of the host's name in the configs
    /// folder, else the XML embedded in the host's assembly), the commands manager and its
    /// automation wrapper, the task panes the automation API and the update bar reach, and the
    /// offline documents shown at start-up.
    /// </summary>
    public abstract class WRibbonBase
    {
        /// <summary>The extension IDs the hosts give the commands manager.</summary>
        public const string WORD_ID = "weldaVo.Word";
        public const string EXCEL_ID = "weldaVo.Excel";
        public const string PPT_ID = "weldaVo.PowerPoint";
        public const string VISIO_ID = "weldaVo.Visio";
        public const string PROJECT_ID = "weldaVo.Project";

        protected IRibbonUI _ribbon;
        protected CommandsManager _wsCmdMgr;
        protected WrapCommandsManager _wsWrpCmdMgr;
        protected CustomTaskPaneURLRetriever _customTaskPaneURLRetriever;
        protected WUpdatesInfoMgr _wsUpdatesInfoMgr;
        protected bool disposed;

        /// <summary>The document panes the host made, by document (or button) key.</summary>
        protected Dictionary<string, CustomTaskPane> _createdTaskPanes;

        /// <summary>The title of the panes that show a server page for a document.</summary>
        protected static string DocPaneTitle => LocalizableResources._WELDAVO_NORMAL;

        private readonly HashSet<string> _panesBeingAdded = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Name of the host's ribbon file that a user may put in the configs folder.</summary>
        protected abstract string GetCustomizableRibbonFileName();

        /// <summary>Name of the ribbon XML embedded in the host's assembly.</summary>
        protected abstract string GetDefaultRibbonResourceName();

        protected abstract Assembly GetDefaultRibbonResourceAssembly();

        /// <summary>
        /// The ribbon XML to load: the customizable file when the configs folder has one, else the
        /// embedded resource's name.
        /// </summary>
        protected string GetResourceFile()
        {
            string customFile = Path.Combine(SysWorkFolder.ConfigureFolder, GetCustomizableRibbonFileName());
            return File.Exists(customFile) ? customFile : GetDefaultRibbonResourceName();
        }

        /// <summary>The text of a ribbon file, or of a resource of the host's assembly; empty when neither exists.</summary>
        protected string GetResourceText(string resourceName)
        {
            if (string.IsNullOrEmpty(resourceName))
            {
                return string.Empty;
            }

            if (File.Exists(resourceName))
            {
                return File.ReadAllText(resourceName);
            }

            Assembly assembly = GetDefaultRibbonResourceAssembly();
            // Resource names are matched without case, as Office hosts have always written them
            // in varying case.
            string name = assembly.GetManifestResourceNames()
                .FirstOrDefault(n => string.Equals(n, resourceName, StringComparison.OrdinalIgnoreCase));
            if (name == null)
            {
                Log.Error($"ribbon resource {resourceName} not found");
                return string.Empty;
            }

            using (Stream stream = assembly.GetManifestResourceStream(name))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>The command ID of a ribbon control.</summary>
        protected string PreprocessRibbonID(IRibbonControl ribbonControl)
        {
            return ribbonControl?.Id;
        }

        /// <summary>
        /// Runs a ribbon command (from the ribbon, a key binding or the automation API). The hosts
        /// do the work in their override after this; here the command is counted for analytics.
        /// </summary>
        public virtual void OnWorkSiteActionMiddle(string ribbonControlId)
        {
            Log.Debug($"ribbon action {ribbonControlId}");
            CommandAnalytics.SendCommandEventToSegment(_wsCmdMgr?.ServerMgr?.PreferredServer, ribbonControlId);
        }

        #region Task panes

        /// <summary>The pane a ribbon button shows: the active document's for a document pane, else the application's.</summary>
        public abstract CustomTaskPane GetCustomTaskPane(string ribbonID);

        public abstract void HideCustomTaskPane(string ribbonID);

        /// <summary>Adds the update bar; false when it could not be shown (a host without task panes).</summary>
        public virtual bool AddUpdatesInfoCustomTaskPane()
        {
            return false;
        }

        /// <summary>
        /// A document pane that shows a server page (profile, versions, timeline…), docked on the
        /// right at a quarter of the screen; the host gives it the page and shows it.
        /// </summary>
        protected CustomTaskPane CreateDocWebCustomTaskPane(CustomTaskPaneCollection taskPanes, string docURL, IWWeldaVoServer server, string ribbonID)
        {
            Log.Debug($"document pane for {ribbonID}: {docURL}");
            var control = new DocWebControl(_wsCmdMgr)
            {
                LoginUserId = server?.LoginUserID,
                CustomerId = server?.CustomerID,
                RibbonID = ribbonID
            };
            CustomTaskPane pane = taskPanes.Add(control, DocPaneTitle);
            pane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
            pane.DockPositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoHorizontal;
            pane.Width = SystemInformation.WorkingArea.Width / 4;
            return pane;
        }

        /// <summary>
        /// A document pane that the commands manager fills for the button (links to files, the
        /// banner), in the protected view window when the document is shown in one.
        /// </summary>
        protected CustomTaskPane CreateDocUserTaskPane(CustomTaskPaneCollection taskPanes, string ribbonID, IWOfficeDocument officeDoc, object protectedViewWindow)
        {
            if (!DocUserCustomTaskPane.IsPaneAvailableForButton(ribbonID))
            {
                return null;
            }
            var control = (UserControl)DocUserControl.CreateInstance(officeDoc?.FullName, ribbonID, _wsWrpCmdMgr);
            string title = DocUserCustomTaskPane.GetPaneTitle(ribbonID);
            CustomTaskPane pane = protectedViewWindow != null ? taskPanes.Add(control, title, protectedViewWindow) : taskPanes.Add(control, title);
            DocUserCustomTaskPane.SetPaneLayout(ribbonID, pane);
            return pane;
        }

        /// <summary>Whether the button shows a pane of its own for each document (web or user-control pane).</summary>
        protected bool IsDocumentCustomTaskPane(string ribbonID)
        {
            return CustomTaskPaneURLRetriever.IsPaneAvailableForButton(ribbonID) || DocUserCustomTaskPane.IsPaneAvailableForButton(ribbonID);
        }

        /// <summary>Whether the pane was opened by the button (or another copy of it, such as "…Versions2").</summary>
        protected bool IsMatchedTaskPane(CustomTaskPane pane, string ribbonID)
        {
            string paneID = (pane?.Control as IWAddinTaskPaneHost)?.RibbonID;
            return paneID != null && ribbonID != null &&
                string.Equals(paneID.TrimEnd("0123456789".ToCharArray()), ribbonID.TrimEnd("0123456789".ToCharArray()), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The visible pane of the active document, whichever button opened it; null when none.</summary>
        public virtual CustomTaskPane GetActiveDocumentCustomTaskPane()
        {
            foreach (string ribbonID in CustomTaskPaneURLRetriever.PaneButtons.Concat(new[] { "weldaVo.EditLinksToFiles", "weldaVo.LinksToFilesBanner" }))
            {
                CustomTaskPane pane = GetCustomTaskPane(ribbonID);
                if (pane != null && pane.Visible)
                {
                    return pane;
                }
            }
            return null;
        }

        public virtual void HideActiveDocumentCustomTaskPane()
        {
            string ribbonID = (GetActiveDocumentCustomTaskPane()?.Control as IWAddinTaskPaneHost)?.RibbonID;
            if (ribbonID != null)
            {
                HideCustomTaskPane(ribbonID);
            }
        }

        /// <summary>The active document's web pane, for the automation API.</summary>
        public virtual IWOfficeTaskPane GetTaskPane()
        {
            return GetActiveDocumentCustomTaskPane()?.Control as IWOfficeTaskPane;
        }

        protected bool IsAddSyncOfflinePaneInProress(string ribbonID)
        {
            lock (_panesBeingAdded)
            {
                return _panesBeingAdded.Contains(ribbonID);
            }
        }

        protected void SetAddSyncOfflinePaneInProress(string ribbonID, bool inProgress)
        {
            lock (_panesBeingAdded)
            {
                if (inProgress)
                {
                    _panesBeingAdded.Add(ribbonID);
                }
                else
                {
                    _panesBeingAdded.Remove(ribbonID);
                }
            }
        }

        #endregion

        #region Offline documents

        /// <summary>Whether the host shows a window, so that offline documents may be offered at start-up.</summary>
        protected virtual bool CanSyncOfflineOnStartup()
        {
            return false;
        }

        /// <summary>Shows the pane of the offline documents that still need uploading, as its button does.</summary>
        protected virtual void ShowOfflinePaneOnStartup()
        {
            OnWorkSiteActionMiddle("weldaVo.SyncOffline");
        }

        /// <summary>Adds the files the host has open: they are not offered for upload while open.</summary>
        protected virtual void GetOfflineScanExcludedFiles(List<string> excludedFiles)
        {
        }

        /// <summary>
        /// At start-up, shows the offline pane when local copies are checked out, never uploaded
        /// or changed since their download (the host's open files left aside).
        /// </summary>
        protected virtual void SyncOfflineOnStartup()
        {
            try
            {
                if (_wsCmdMgr == null || !CanSyncOfflineOnStartup())
                {
                    return;
                }

                var excludedFiles = new List<string>();
                GetOfflineScanExcludedFiles(excludedFiles);
                if (WPortableManager.HasUnloadedDocument(_wsCmdMgr.WOptions, null, excludedFiles.ToArray()))
                {
                    ShowOfflinePaneOnStartup();
                }
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, e, nameof(SyncOfflineOnStartup));
            }
        }

        #endregion

        /// <summary>Shuts the commands manager and the update bar down with the host.</summary>
        protected void BaseShutdown()
        {
            _wsCmdMgr?.OnShutdown();
            _wsUpdatesInfoMgr?.Dispose();
            _wsUpdatesInfoMgr = null;
        }

        /// <summary>Closes the document panes the host made and lets the automation object go.</summary>
        protected void BaseDispose()
        {
            if (_createdTaskPanes != null)
            {
                foreach (CustomTaskPane pane in _createdTaskPanes.Values.ToList())
                {
                    pane?.Dispose();
                }
            }
            _wsWrpCmdMgr = null;
        }
    }
}
