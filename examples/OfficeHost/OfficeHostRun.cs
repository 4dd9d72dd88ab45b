using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Com.weldaVo.iwAddinExtension;
using Com.weldaVo.iwCommandUtilities;
using Com.weldaVo.IWAddinInterfaces;
using Com.weldaVo.WorkOfficeAddIn;
using Microsoft.Office.Core;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Ribbon;
using OfficeStandIn;
using weldaVo.IWInterfaces;
using weldaVo.Work.Tools;
using weldaVo.Work.Tools.WPickerData;
using Excel = Microsoft.Office.Interop.Excel;
using MSProject = Microsoft.Office.Interop.MSProject;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using Visio = Microsoft.Office.Interop.Visio;
using Word = Microsoft.Office.Interop.Word;

namespace OfficeHost
{
    /// <summary>
    /// One Office host (the stand-in application) with its add-in loaded the way Office loads it:
    /// the add-in's ThisAddIn by name, its ribbon (GetCustomUI, then the onLoad callback the XML
    /// names), start-up, then the automation object. Ribbon controls are pressed by calling the
    /// callbacks their XML names; documents are opened, saved and closed the host's own way,
    /// which raises the host's events.
    /// </summary>
    public sealed class OfficeHostRun : IDisposable
    {
        private sealed class Host
        {
            public string AddIn;
            public string RibbonId;
            public Func<object> NewApplication;
            public Func<object, object> ActiveDocument;
            public Func<object, string> FullName;
            public Action<object, object> Save;
            public Action<object, string> Type;
            public Action<object, object> Close;
        }

        private static readonly Dictionary<string, Host> Hosts = new Dictionary<string, Host>
        {
            ["word"] = new Host { AddIn = "weldaVo.WordVstoAddIn.15", RibbonId = "Microsoft.Word.Document", NewApplication = () => new WordApplication(),
                ActiveDocument = app => ((Word.Application)app).Documents.Count > 0 ? ((Word.Application)app).ActiveDocument : null,
                FullName = doc => ((Word.Document)doc).FullName, Type = (app, text) => { ((Word.Application)app).Selection.WholeStory(); ((Word.Application)app).Selection.Text = text; }, Save = (app, doc) => ((Word.Document)doc).Save(), Close = (app, doc) => ((Word.Document)doc).Close(false) },
            ["excel"] = new Host { AddIn = "weldaVo.ExcelVstoAddIn.15", RibbonId = "Microsoft.Excel.Workbook", NewApplication = () => new ExcelApplication(),
                ActiveDocument = app => ((Excel.Application)app).ActiveWorkbook,
                FullName = doc => ((Excel.Workbook)doc).FullName, Save = (app, doc) => ((Excel.Workbook)doc).Save(), Close = (app, doc) => ((Excel.Workbook)doc).Close(false) },
            ["powerpoint"] = new Host { AddIn = "weldaVo.PowerPointVstoAddIn.15", RibbonId = "Microsoft.PowerPoint.Presentation", NewApplication = () => new PowerPointApplication(),
                ActiveDocument = app => ((PowerPoint.Application)app).Presentations.Count > 0 ? ((PowerPoint.Application)app).ActivePresentation : null,
                FullName = doc => ((PowerPoint.Presentation)doc).FullName, Save = (app, doc) => ((PowerPoint.Presentation)doc).Save(), Close = (app, doc) => ((PowerPoint.Presentation)doc).Close() },
            ["visio"] = new Host { AddIn = "weldaVo.VisioVstoAddIn.15", RibbonId = "Microsoft.Visio.Drawing", NewApplication = () => new VisioApplication(),
                ActiveDocument = app => ((Visio.Application)app).ActiveDocument,
                FullName = doc => ((Visio.Document)doc).FullName, Save = (app, doc) => ((Visio.Document)doc).Save(), Close = (app, doc) => ((Visio.Document)doc).Close() },
            ["project"] = new Host { AddIn = "weldaVo.ProjectVstoAddIn.15", RibbonId = "Microsoft.Project.Project", NewApplication = () => new ProjectApplication(),
                ActiveDocument = app => ((ProjectApplication)app).ActiveProject,
                FullName = doc => ((MSProject.Project)doc).FullName, Save = (app, doc) => ((ProjectApplication)app).FileSave(), Close = (app, doc) => ((ProjectApplication)app).FileClose() },
        };

        private readonly Host _host;
        private AddInBase _addIn;

        public static IEnumerable<string> HostNames => Hosts.Keys;

        public OfficeHostRun(string host)
        {
            if (!Hosts.TryGetValue(host.ToLowerInvariant(), out _host))
                throw new ArgumentException("no such host: " + host, nameof(host));
            Application = _host.NewApplication();
        }

        /// <summary>The stand-in application.</summary>
        public object Application { get; }

        public IRibbonExtensibility Ribbon { get; private set; }

        public string CustomUI { get; private set; }

        public RibbonUI RibbonUI { get; } = new RibbonUI();

        public IWWrapAddinCommon Automation { get; private set; }

        /// <summary>The add-in's task panes, which the host shows beside its windows.</summary>
        public CustomTaskPaneCollection TaskPanes => _addIn.CustomTaskPanes;

        public object ActiveDocument => _host.ActiveDocument(Application);

        /// <summary>The full name of the active document; null when none is open.</summary>
        public string ActiveDocumentName => ActiveDocument == null ? null : _host.FullName(ActiveDocument);

        /// <summary>The document the user chooses in the open picker (a server document id).</summary>
        public string ChosenDocument { get; set; } = "DB1!1.1";

        /// <summary>Loads the add-in: its ThisAddIn, ribbon, ribbon XML and onLoad, start-up and automation object.</summary>
        public void Load()
        {
            // The stand-in host has no windows: the add-in's hook that keeps Office in front after
            // its dialogs has nothing to watch (its settable delegates allow this).
            WindowHooking.SetHook = app => { };
            WindowHooking.ReleaseHook = () => { };
            // Windows gives every process LocalAppData (the add-in keeps its add-in inventory
            // under it); the host sets it here where the system does not.
            if (Environment.GetEnvironmentVariable("LocalAppData") == null)
                Environment.SetEnvironmentVariable("LocalAppData", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
            Type type = Assembly.Load(_host.AddIn).GetType("Com.weldaVo.WorkOfficeAddIn.ThisAddIn", true);
            _addIn = (AddInBase)Activator.CreateInstance(type, Application);
            // Office lists the add-ins it loads in its COM add-ins, by their ProgId (the add-in's
            // registry key, which names no description and no class id), with the object the
            // add-in hands out.
            var comAddIn = new AddIn(_host.AddIn, _host.AddIn, string.Empty);
            (Application.GetType().GetProperty("COMAddIns")?.GetValue(Application) as AddInList)?.Add(comAddIn);
            WFilePickers.CreateOpen = server => new ChoosingPicker(this);
            Ribbon = _addIn.Load(ribbon =>
            {
                CustomUI = ribbon.GetCustomUI(_host.RibbonId);
                string onLoad = (string)XElement.Parse(CustomUI).Attribute("onLoad");
                ribbon.GetType().GetMethod(onLoad).Invoke(ribbon, new object[] { RibbonUI });
            }, out object automation);
            comAddIn.Object = automation;
            Automation = (IWWrapAddinCommon)automation;
        }

        /// <summary>
        /// Calls the callback that a control's attribute names (onAction by default), as Office
        /// does when the control is pressed or drawn (or the backstage, by its element name, is
        /// shown or hidden); a repurposed command (idMso) gets the cancel flag, which comes back
        /// as the result.
        /// </summary>
        public object Press(string controlId, string attribute = "onAction")
        {
            XElement control = XElement.Parse(CustomUI).Descendants()
                .FirstOrDefault(e => (string)e.Attribute("id") == controlId || (string)e.Attribute("idMso") == controlId || e.Name.LocalName == controlId)
                ?? throw new ArgumentException("the ribbon has no control " + controlId);
            string callback = (string)control.Attribute(attribute) ?? throw new ArgumentException(controlId + " has no " + attribute);
            MethodInfo method = Ribbon.GetType().GetMethod(callback);
            var args = method.GetParameters().Length == 2 ? new object[] { new RibbonControl(controlId), false } : new object[] { new RibbonControl(controlId) };
            object result = method.Invoke(Ribbon, args);
            return args.Length == 2 ? args[1] : result;
        }

        /// <summary>Types text into the active document where the stand-in host edits text (Word).</summary>
        public void Type(string text)
        {
            _host.Type?.Invoke(Application, text);
        }

        /// <summary>Ctrl+S: the FileSave command the ribbon takes over; unless it cancelled, the host saves the document itself.</summary>
        public void Save()
        {
            object doc = ActiveDocument;
            if (!(bool)Press("FileSave"))
                _host.Save(Application, doc);
        }

        /// <summary>Closes the active document the host's way, without saving it.</summary>
        public void Close()
        {
            _host.Close(Application, ActiveDocument);
        }

        /// <summary>What the server has of the chosen document: its versions, and those checked out.</summary>
        public string ServerState()
        {
            IWRestDocumentAgent documents = weldaVo.iwObjects.WServerMgr.Instance.PreferredServer.RestAgency.DocumentAgent;
            IWDocument[] versions = documents.GetDocumentVersions(documents.GetDocument(WDocumentManager.GetPartialDocumentInfoFromID(ChosenDocument)), 0);
            return "versions " + string.Join(", ", versions.Select(v => v.VersionNumber).OrderBy(n => n))
                + "; checked out: " + (string.Join(", ", versions.Where(v => v.IsCheckedOut).Select(v => v.VersionNumber)) is string o && o.Length > 0 ? o : "none");
        }

        /// <summary>Runs the host's message loop for a while, as Office does between the user's actions (the add-in's timers tick).</summary>
        public void Idle(int milliseconds = 1500)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end)
            {
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
        }

        public void Dispose()
        {
            _addIn?.Unload();
        }

        /// <summary>The open picker as the user works it: the chosen document comes back.</summary>
        private sealed class ChoosingPicker : IFiwFilePickerOpen
        {
            private readonly OfficeHostRun _run;

            public ChoosingPicker(OfficeHostRun run)
            {
                _run = run;
            }

            public bool? ShowDialog(IntPtr parent) => true;

            public IWObjects SelectedWObjects => null;

            public WObjects SelectedDocuments
            {
                get
                {
                    IWDocument document = WDocumentManager.GetPartialDocumentInfoFromID(_run.ChosenDocument);
                    return new WObjects { new WObject(WDocProfileManager.GetSerializedProfileFromDoc(document)) };
                }
            }

            public WAction SelectedAction => null;
        }
    }
}
