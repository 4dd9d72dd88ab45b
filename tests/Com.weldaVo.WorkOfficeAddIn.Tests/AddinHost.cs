using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Com.weldaVo.iwAddinExtension;
using Com.weldaVo.WorkOfficeAddIn.Patcher.Tests;
using Com.weldaVo.iwCommandUtilities.Tests;
using Com.weldaVo.IWAddinInterfaces;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Common;
using Microsoft.Office.Tools.Ribbon;
using OfficeStandIn;
using weldaVo.IWInterfaces;
using weldaVo.iwFilePicker;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using weldaVo.Work.Tools;
using PickerObject = weldaVo.Work.Tools.WPickerData.WObject;
using PickerObjects = weldaVo.Work.Tools.WPickerData.WObjects;

namespace Com.weldaVo.WorkOfficeAddIn.Tests
{
    /// <summary>
    /// The stand-in server (signed in as ALICE, the preferred server) for the add-in tests; the
    /// local copies they make are removed at the end.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        public ServerFixture()
        {
            Stand = new WorkServerStandIn();
            WServerMgr.Instance.SetPreferredServer(Stand.Server);
        }

        public WorkServerStandIn Stand { get; }

        /// <summary>A new document of the tests' own (in the seed's folder DB1!2), with the text; its id.</summary>
        public string NewDocument(string name, string text)
        {
            string file = Path.Combine(Path.GetTempPath(), name + ".txt");
            File.WriteAllText(file, text);
            var profile = new WDocument { Description = name, Database = "DB1", Class = "DOC", Type = "ANSI", DocExtension = "txt" };
            string json = null;
            ((WeldaVo.Server.Rest.Service.iClientV2)Stand.Server.RestService).UploadFileToFolder(new WFolder { ID = "DB1!2", Database = "DB1" }, file,
                profile, IWEnumFileLockOption.iwFileUnlock, null, out IWDocument document, ref json);
            File.Delete(file);
            return document.ID;
        }

        public void Dispose()
        {
            foreach (string folder in Directory.GetDirectories(SysWorkFolder.DocumentRoot, Stand.Server.Display_name + "*"))
            {
                foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                {
                    File.SetAttributes(file, FileAttributes.Normal);
                }
                Directory.Delete(folder, true);
            }
            Stand.Dispose();
        }
    }

    /// <summary>
    /// A host add-in as the hosts (004-008) join the core: the Word stand-in, its task panes, the
    /// commands manager initialized on it, the ribbon (onLoad, actions, task panes) and the
    /// automation object. The pickers the commands show are this host's fakes.
    /// </summary>
    public sealed class AddinHost : WRibbonBase, IDisposable
    {
        public AddinHost(bool uiVisible = true)
        {
            UIVisible = uiVisible;
            Word = new WordApplication();
            TaskPanes = new TaskPaneCollection(() => Word.Documents.Count > 0 ? (object)Word.ActiveWindow : null);
            Extensibility = new WAddinCommandExtensibility();
            _wsCmdMgr = new CommandsManager();
            _wsCmdMgr.Initialize(Word, Word.Name, Word.Version, Extensibility, WORD_ID);
            _wsCmdMgr.OnUpdateCommandUI += (sender, e) => _wsCmdMgr.InvalidateweldaVoRibbonControls();
            _customTaskPaneURLRetriever = new CustomTaskPaneURLRetriever();
            Ribbon = new RibbonUI();
            _wsCmdMgr.OnRibbonLoaded(Ribbon);
            Automation = new WrapCommandsManager(_wsCmdMgr) { CalledRibbon = this };
            WFilePickers.CreateOpen = server => Picker;
            WFilePickers.CreateSave = server => Picker;
        }

        public WordApplication Word { get; }

        public CommandsManager Manager => _wsCmdMgr;

        public WrapCommandsManager Automation { get; }

        public WAddinCommandExtensibility Extensibility { get; }

        public RibbonUI Ribbon { get; }

        public CustomTaskPaneCollection TaskPanes { get; }

        /// <summary>Whether the ribbon runs commands with their dialogs (the host's Visible).</summary>
        public bool UIVisible { get; set; }

        /// <summary>Closes the message boxes and dialogs the add-in shows (as the user would), recording their captions; no test waits on a box.</summary>
        internal DialogCloser Dialogs { get; } = new DialogCloser();

        /// <summary>The picker the commands get.</summary>
        public FakePicker Picker { get; } = new FakePicker();

        /// <summary>Whether the start-up offered the offline documents.</summary>
        public bool OfflinePaneShown { get; private set; }

        public string CustomUI(string ribbonId) => GetResourceText(GetResourceFile());

        /// <summary>Opens a server document from the ribbon, chosen in the picker; gives the host's document.</summary>
        public Document Open(string documentId)
        {
            Picker.Documents.Clear();
            Picker.Documents.Add(Com.weldaVo.iwCommandUtilities.WDocumentManager.GetPartialDocumentInfoFromID(documentId));
            Automation.WeldaVoOpen();
            return Word.ActiveDocument;
        }

        /// <summary>Replaces the text of the active document.</summary>
        public void Type(string text)
        {
            Word.Selection.WholeStory();
            Word.Selection.Text = text;
        }

        public void StartUp() => SyncOfflineOnStartup();

        /// <summary>
        /// Joins Word's document open as the Word host does for a server document's local copy:
        /// the add-in handles the opened file (the co-authoring check, the open command), then
        /// its OLE links.
        /// </summary>
        public void JoinDocumentOpen()
        {
            Word.DocumentOpen += doc =>
            {
                IWAddinFile file = _wsCmdMgr.GetOrAddWAddinFile(doc, doc.FullName);
                if (file?.FileType != EnumFileType.Online)
                {
                    return;
                }
                var status = IWCommandExecuteStatus.None;
                _wsCmdMgr.HandleOpenedFile(file, ref status, doc.ReadOnly ? IWEnumAttemptFileOperation.IW_ATTEMPT_READONLY : IWEnumAttemptFileOperation.IW_ATTEMPT_EDIT,
                    out _, out _, out bool closed);
                if (!closed)
                {
                    _wsCmdMgr.HandleOleLinksOnOpen(file);
                }
            };
        }


        public override void OnWorkSiteActionMiddle(string ribbonControlId)
        {
            base.OnWorkSiteActionMiddle(ribbonControlId);
            if (CustomTaskPaneURLRetriever.IsPaneAvailableForButton(ribbonControlId) && AddDocWebPane(ribbonControlId))
            {
                return;
            }
            if (!string.IsNullOrEmpty(AppCustomTaskPane.GetPaneTitle(ribbonControlId)) && AddAppPane(ribbonControlId))
            {
                return;
            }
            IWEnumAttemptFileOperation op = IWEnumAttemptFileOperation.IW_ATTEMPT_OPERATION_NONE;
            _wsCmdMgr.OnCommandAction(ribbonControlId, UIVisible, ref op, out _, out _);
        }

        /// <summary>The server page of the active document in a pane of its own, as the hosts show the profile, versions and timeline.</summary>
        private bool AddDocWebPane(string ribbonID)
        {
            IWDocument document = _wsCmdMgr.GetWDocumentFromObject(Word.ActiveDocument, Word.ActiveDocument.FullName);
            if (document == null)
            {
                return true;
            }
            var control = new DocWebControl(_wsCmdMgr) { RibbonID = ribbonID };
            IWWeldaVoServer server = document.Server;
            control.InitDocumentUrl(_customTaskPaneURLRetriever.DetermineBaseTaskPaneURL(server.RestHostUrl),
                string.Format(CustomTaskPaneURLRetriever.GetPaneURLForButton(ribbonID), document.ID), server.Token, Word.ActiveDocument.FullName);
            TaskPanes.Add(control, LocalizableTitle).Visible = true;
            return true;
        }

        private const string LocalizableTitle = "weldaVo";

        private bool AddAppPane(string ribbonID)
        {
            CustomTaskPane pane = AppCustomTaskPane.GetOrCreatePane(ribbonID, TaskPanes);
            int count = -1;
            _wsCmdMgr.OnAddCustomTaskPane(ribbonID, pane.Control, ref count);
            pane.Visible = true;
            return true;
        }

        public override CustomTaskPane GetCustomTaskPane(string ribbonID)
        {
            if (!IsDocumentCustomTaskPane(ribbonID))
            {
                return AppCustomTaskPane.GetPane(ribbonID, TaskPanes);
            }
            return TaskPanes.Cast<CustomTaskPane>().FirstOrDefault(p => IsMatchedTaskPane(p, ribbonID)
                && string.Equals((p.Control as DocWebControl)?.DocumentFullName, Word.ActiveDocument.FullName, StringComparison.OrdinalIgnoreCase));
        }

        public override void HideCustomTaskPane(string ribbonID)
        {
            CustomTaskPane pane = GetCustomTaskPane(ribbonID);
            if (pane != null)
            {
                TaskPanes.Remove(pane);
            }
        }

        public override bool AddUpdatesInfoCustomTaskPane() => AddAppPane("weldaVo.AddinUpdatesInfo");

        protected override bool CanSyncOfflineOnStartup() => Word.Visible;

        protected override void ShowOfflinePaneOnStartup()
        {
            OfflinePaneShown = true;
            AddAppPane("weldaVo.SyncOffline");
        }

        protected override void GetOfflineScanExcludedFiles(List<string> excludedFiles)
        {
            excludedFiles.AddRange(Word.Documents.Cast<Document>().Select(d => d.FullName));
        }

        protected override string GetCustomizableRibbonFileName() => "imTestRibbon.15.xml";

        protected override string GetDefaultRibbonResourceName() => "Com.weldaVo.WorkOfficeAddIn.Tests.TestRibbon.xml";

        protected override Assembly GetDefaultRibbonResourceAssembly() => typeof(AddinHost).Assembly;

        public void Dispose()
        {
            foreach (Document document in Word.Documents.Cast<Document>().ToList())
            {
                document.Close(false);
            }
            _wsCmdMgr.Dispose();
            TaskPanes.Dispose();
            Dialogs.Dispose();
        }
    }

    /// <summary>The file picker as the user works it: it records that it was shown and gives back the documents, the name and type typed and the folder set on it (in the JSON the picker writes), or nothing when cancelled.</summary>
    public sealed class FakePicker : IFiwFilePickerOpen, IFiwFilePickerSave
    {
        public int Shown { get; private set; }

        public bool Cancel { get; set; }

        public List<IWDocument> Documents { get; } = new List<IWDocument>();

        public string Name { get; set; } = "Memo";

        public string Type { get; set; } = "ANSI";

        public string FolderId { get; set; } = "DB1!2";

        public bool? ShowDialog(IntPtr parent)
        {
            Shown++;
            return !Cancel;
        }

        public IWObjects SelectedWObjects => null;

        public PickerObjects SelectedDocuments
        {
            get
            {
                var objects = new PickerObjects();
                objects.AddRange(Documents.Select(d => new PickerObject(Com.weldaVo.iwCommandUtilities.WDocProfileManager.GetSerializedProfileFromDoc(d))));
                return objects;
            }
        }

        public global::weldaVo.Work.Tools.WPickerData.WAction SelectedAction => null;

        private IWFolder Folder => WServerMgr.Instance.PreferredServer.RestAgency.FolderAgent.GetFolder("DB1", FolderId);

        public PickerObject NewDocument => new PickerObject(WebFormJson.GetFileSaveFormReturnedJson(Folder,
            new WDocument { ID = "new", Description = Name, Type = Type, Class = "DOC", Database = "DB1" }));

        public PickerObject SaveLocation => new PickerObject(WebFormJson.GetFolderAsJson(Folder));
    }
}
