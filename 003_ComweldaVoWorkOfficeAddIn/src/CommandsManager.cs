/*
 * Coordinates an Office add-in's commands, ribbon images and the tracking of server-backed files
 * that the host application opens and closes. The constructor builds the configuration, server and
 * cache helpers and picks one of two close-handling modes: timer mode, with dictionaries polled by
 * a scheduler, or a ToReleaseFiles worker. Only the fields of the chosen mode are created.
 * Initialize must follow construction with the host application object; it registers context
 * items, starts the release worker when needed and preloads the browse dialog. File lookups go
 * through GetOrAddWAddinFile into the cache manager, and UI refreshes are posted to the Windows
 * Forms synchronization context captured at construction.
 */
using Microsoft.Office.Core;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using Com.weldaVo.IWAddinInterfaces;
using Com.weldaVo.WorkOfficeAddIn.Properties;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using weldaVo.Work.Integration.Objects;
using iwForms;
namespace Com.weldaVo.WorkOfficeAddIn
{
    [ComVisible(true)]
    [Guid("6DE0212F-01E5-4951-9FCF-F26C019CE148")]
    [ClassInterface(ClassInterfaceType.None)]
    // Interface of the class is IWAddinCommon
    public partial class CommandsManager : StandardOleMarshalObject, IWAddinCommon, IDisposable, IWTaskPanelActionHandler
    {
        #region private data members

        /// <summary>
        /// Set only by OnRibbonLoaded when the host hands over its ribbon.
        /// </summary>
        private IRibbonUI _ribbon;
        private string _APPLICATION_NAME;
        private string _APP_VERSION;
        private WAddinCommandExtensibility g_objWSExtensibility;
        private WEvents _wsEvents;
        private MiscUtils _miscUtils;
        private readonly WConfigMgr g_configMgr;
        private readonly WConfigMgr _resConfigMgr;
        private const string CUSTOMIZABLE_ADDIN_CONFIG_FILE = "iwOfficeAddinsConfig.xml";
        /// <summary>
        /// Key for the WContextItems store created in the constructor; used as given.
        /// </summary>
        private const string KEY_GLOBAL_CACHE = "7A47E8AA-EF43-49D0-903A-B6CA24AB3B63";
        private WAddinBackstageViewActionParams _actionParams;
        private int _cOfficeEventHandling;
        private readonly OptionsCache  optionsCache;
        private IWAddinFileHandler _wsFileCaptionHandler;
        private IWAddinFileHandler _filePrintHandler;
        private bool _bEnableInvokeBuildInOp;
        /// <summary>
        /// Starts empty in the constructor.
        /// </summary>
        private readonly List<String> _openedFiles;

        private bool _bStartupSnapConnect;
        private readonly FileSaveManager _fileSaveManager;
        private readonly FileReleaseManager _fileReleaseManager;
        private IWEnumBackStageViewFilter _enumBSSaveViewFilter;
        /// <summary>
        /// Refreshed in Initialize and whenever the server manager reports a preferred-server
        /// change.
        /// </summary>
        private IWWeldaVoServer _lastPreferredServer;
        /// <summary>
        /// Captured in the constructor right after a WindowsFormsSynchronizationContext is
        /// installed, so FireChangeEvent callbacks run on the thread that built this object.
        /// </summary>
        private readonly SynchronizationContext _syncContext;
        private const string VIEW_PDF_EVENT_NAME = "ViewPDF";
        private const string LOGOUT_ALL_SERVERS_EVENT_NAME = "LogoutAllServers";
        /// <summary>
        /// Re-entry guard for the posted change callback; set inside its try and cleared in its
        /// finally.
        /// </summary>
        private bool _bInsideEventHandler;
        /// <summary>
        /// Captions of the last preferred server, or null when there is none.
        /// </summary>
        private IWCaptionInfos _captionInfos;
        private readonly WCacheFileManager _wCachedFileManager;

        #region Timer handling
        /// <summary>
        /// Created only when timer-based close handling is off; in timer mode it stays null.
        /// </summary>
        private readonly ToReleaseFiles _toReleaseFile;
        private Task _releaseTask;
        /// <summary>
        /// Created only in timer mode; it is stopped while the pending-close dictionary is edited
        /// and started again only when entries remain.
        /// </summary>
        private VelveMexScheduler _monitorFileCloseTimer;
        /// <summary>
        /// Keyed by the lower-cased full path, so differently cased paths to one file share one
        /// entry.
        /// </summary>
        private readonly Dictionary<string, IWAddinFile> _aFilesNeed2Close;
        private readonly Dictionary<string, IWAddinFile> _aFilesNeed2Del;
        /// <summary>
        /// While true, RemoveTimerMonitoredFile will not restart the close-monitor timer.
        /// </summary>
        private bool _blockTimerOnClosingPortableFile;
        #endregion Timer handling

        #region RequestAppCloseFile handling
        /// <summary>
        /// The initializer is overwritten in the constructor by HandleCloseWithTimer(); being
        /// readonly, the mode is fixed for the object's lifetime and decides which mode's fields
        /// exist.
        /// </summary>
        private readonly bool _handleCloseWithTimer = true;
        /// <summary>
        /// Unlike the close-monitor timer, created in both modes, with OnRequestAppCloseFiles as
        /// its tick handler.
        /// </summary>
        private readonly VelveMexScheduler _requestAppCloseFileTimer;
        /// <summary>
        /// files need to close by API request.
        /// </summary>
        private readonly Dictionary<string, string> _aFilesNeed2CloseByApp;
        /// <summary>
        /// Stores WAddinFilePath => SetTime, that are already emitted CLOSE event
        /// </summary>
        protected readonly Dictionary<string, DateTime> _aFilesRequested2HandleAfterClose;
        /// <summary>
        /// It stores the drive paths, which are requested to open AFTER closing the current files.
        ///     Key     : full drive file path, which it request to open.
        ///     Value   : the target file path in the cross server, on which appearance, the Key path will be dispatched
        /// </summary>
        protected readonly Dictionary<string, string> _aClassicLinkDriveFileNeeded2HandleAfterClose;
        #endregion RequestAppCloseFile handling

        /// <summary>
        /// Interval given to both schedulers, in the schedulers' own Interval units.
        /// </summary>
        private const int FILE_CLOSE_MONITOR_INTERVAL = 500;
        /// <summary>
        /// Explicit override for BackStageVisible; while null the value is derived from the open
        /// file count.
        /// </summary>
        private bool? _backstageVisibile;
        private bool _disposed;

        #endregion private data members

        #region event handling
        public event OnUpdateCommandUIHandler OnUpdateCommandUI;

        public event OnOfficeFileUpdatedHandler OnFileUpdated;

        public event OnCommandFiredHandler OnCommandFired;
        // event that to radiate the appliation has closed the open file window and to let
        // the addin know to close the associated docs if any
        internal event DocumentBeforeCloseEventHandler ManagedFileBeforeClose;

        // event that to radiate the appliation has deleted the open document and to let
        // the addin know to close the associated docs if any
        internal event DocumentDeletedEventHandler ManagedDocumentDeleted;

        #endregion event handling

        #region public data members

        public bool ExecuteNativeMso { get; set; }

        /// <summary>
        /// Serializes MonitorFiles2Close so concurrent callers do not edit the pending-close
        /// dictionary or the release worker at the same time.
        /// </summary>
        private readonly object _thisLock = new object();

        /// <summary>
        /// Static map from file name to a cloud read-only flag, consulted on every
        /// GetOrAddWAddinFile lookup.
        /// </summary>
        public static Dictionary<string, bool?> CloudReadOnlyMap => _cloudReadOnlyMap;
        #endregion public data members
        #region constructors and destructors

        // constructor
        public CommandsManager()
        {
            // The context store must exist before Initialize adds the application entries to it.
            ContextItems = new WContextItems(KEY_GLOBAL_CACHE);
            
            g_configMgr = new WConfigMgr();
            _resConfigMgr = new WConfigMgr();
            ServerMgr = WServerMgr.Instance;

            optionsCache = new OptionsCache(ServerMgr);
            _fileSaveManager = new FileSaveManager(this);

            _fileReleaseManager = new FileReleaseManager(this);
            _wCachedFileManager = new WCacheFileManager(this);

            _blockTimerOnClosingPortableFile = false;
            // Decides the close-handling mode before any mode-specific field is created.
            _handleCloseWithTimer = HandleCloseWithTimer();

            // Timer mode creates the four tracking dictionaries and the close-monitor scheduler.
            // The other mode creates only the ToReleaseFiles worker, which Initialize later runs
            // on a task. Members that touch the other mode's fields, such as FilesTobeClosedCount,
            // assume timer mode.
            if (_handleCloseWithTimer)
            {
                _aFilesNeed2Close = new Dictionary<string, IWAddinFile>();
                _aFilesRequested2HandleAfterClose = new Dictionary<string, DateTime>();
                _aClassicLinkDriveFileNeeded2HandleAfterClose = new Dictionary<string, string>();

                _aFilesNeed2Del = new Dictionary<string, IWAddinFile>();
                
                _monitorFileCloseTimer = new WScheduler {Interval = FILE_CLOSE_MONITOR_INTERVAL };
                _monitorFileCloseTimer.Tick += OnHandlingPendingFiles;
            }
            else
            {
                _toReleaseFile = new ToReleaseFiles(this);
            }

            // Keeps _lastPreferredServer and _captionInfos in step with the server manager after
            // construction.
            ServerMgr.PreferredServerChanged += Instance_PreferredServerChanged;

            BSOpenFilter = IWEnumBackStageViewFilter.IWEnumBackStageViewFilter_None;
           _enumBSSaveViewFilter = IWEnumBackStageViewFilter.IWEnumBackStageViewFilter_None;
            _openedFiles = new List<string>();

            _requestAppCloseFileTimer = new WScheduler{Interval = FILE_CLOSE_MONITOR_INTERVAL};
            _requestAppCloseFileTimer.Tick += OnRequestAppCloseFiles;
            _aFilesNeed2CloseByApp = new Dictionary<string, string>();

            // SetSynchronizationContext affects only the current thread; reading Current back
            // right after yields the same context, which FireChangeEvent later posts to.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            _syncContext = SynchronizationContext.Current;
        }

        /// <summary>
        /// Triggers when the preferred server switches
        /// </summary>
        private void Instance_PreferredServerChanged(object sender, EventArgs e)
        {
            // The server may be null here, in which case the captions become null too; the
            // backstage view is still invalidated so it redraws for the new state.
            _lastPreferredServer = ServerMgr.PreferredServer;
            _captionInfos = _lastPreferredServer?.Captions;
            WBSInvalidateView(true);
        }

        /// <summary>
        /// Must run once after construction; later calls to ConnectionMode and the image lookups
        /// rely on the application object and context items registered here.
        /// </summary>
        public void Initialize(object applicationObject, string appName, string appVersion,
                               object extensibilityObject, string extensionID)
        {
            Application = applicationObject;
            OfficeApplication = WIntegratedAppFactory.CreateOfficeApplication(applicationObject);
            _APPLICATION_NAME = appName;
            _APP_VERSION = appVersion;
            // The 'as' cast yields null for any other extensibility type, which skips the
            // command-manager wiring below.
            g_objWSExtensibility = extensibilityObject as WAddinCommandExtensibility;

            if (g_objWSExtensibility != null)
            {
                // pass commands manger to WSExtensibility object
                // this will faciliate the onUpdateCommandUI and oncommand events
                // to be handled well
                g_objWSExtensibility.CommandsManager = this;
            }

            // These context entries make the host application, its wrapper and the extension ID
            // available to code that reads ContextItems.
            ContextItems.Add("ApplicationName", _APPLICATION_NAME);
            ContextItems.Add("ApplicationObject", Application);
            ContextItems.Add("IntegratedApplication", OfficeApplication);
            ContextItems.Add("weldaVo.ExtensionID", extensionID);

            InitializeCommonConfigManager(string.Empty);
            _lastPreferredServer = ServerMgr.PreferredServer;

            IsShutDown = false;

            // Only in the ToReleaseFiles mode: its monitor loop runs on a thread-pool task, and
            // the task is kept in _releaseTask.
            if (!_handleCloseWithTimer)
            {
                _releaseTask = Task.Factory.StartNew(() =>
                {
                    _toReleaseFile.MonitorAndReleaseFiles();
                });
            }

            WBrowserPreloaders.CreateInstance(EBrowserPreloaderTypes.BrowseDialog);
            WBSInitializeView();
            // Preloading happens only when a preferred server exists and is connected at startup.
            if (_lastPreferredServer != null && _lastPreferredServer.Connected)
            {
                WBrowserPreloaders.Instance?.Load(_lastPreferredServer,
                    EBrowserPreloaderTypes.BrowseDialog);

                // Applies only when the application name contains "word" in any case, the
                // preloader feature is enabled and the native file picker is off.
                if (appName.ToLowerInvariant().Contains("word") &&
                    WBrowserPreloaders.IsFeatureEnabled() &&
                   !WOptionsSettings.NativeFilePicker.TurnedOn)
                {
                    // An invisible modal form that closes itself once shown, so ShowDialog returns,
                    // and Close afterwards disposes it.
                    Form f = new Form { AllowTransparency = true, Opacity = 0 };
                    f.Shown += (s, ev) => f.Close();
                    f.ShowDialog();
                    f.Close();
                }
            }

            // Checks if native drive linking is enabled, and then fires the async request to write the server mapping to the config
            WOptionsSettings.OleLinking.FeatureEnabledOnDriveAsync();
        }

        public virtual object Application { get; private set; }

        public virtual string ApplicationName => _APPLICATION_NAME;

        public IWOfficeApplication OfficeApplication { get; protected set; }

        public IWServerMgr ServerMgr { get; set; }

        public WContextItems ContextItems { get; set; }

        
        /// <summary>
        /// Active mode is the negation of IsPassiveMode, so the two can never both hold.
        /// </summary>
        public virtual bool IsActiveMode => !IsPassiveMode();

        public IWEnumBackStageViewFilter BSOpenFilter { get; set; }

        /// <summary>
        /// Read-only view of the save filter; it starts as None in the constructor.
        /// </summary>
        public IWEnumBackStageViewFilter GetBSSaveFilter => _enumBSSaveViewFilter;
        // gets or sets a value indicating that print event handling will ignore the print messages
        // this is used in case of crystal reports, we let operating system handle printing
        // otherwise, let users print by themselves
        // a readlon we have this flag is, some applications don't have print events
        public bool SkipPrintEvent { get; set; }

        public bool IsShutDown { get; set; }

        public virtual MiscUtils MiscUtils => _miscUtils;

        public virtual IWOptions WOptions => ServerMgr.Options;

        public virtual WEvents WSEvents => _wsEvents;

        /// <summary>
        /// Setting a value pins the result; until then the getter derives it from the open file
        /// count.
        /// </summary>
        public bool BackStageVisible {
            get => GetBackstageVisible();
            set => _backstageVisibile = value;
        }

        /// <summary>
        /// Count of files queued for timer-based closing.
        /// </summary>
        public int FilesTobeClosedCount => _aFilesNeed2Close.Count;

        public object LastActiveFile { get; set; }

        public string LastActiveFileName { get; set; }
        /// <summary>
        /// The backstage counts as visible when no count can be obtained or no file is open. For
        /// example, with no OfficeApplication the count is null and the result is true; with two
        /// files open it is false.
        /// </summary>
        private bool GetBackstageVisible()
        {
            if (_backstageVisibile.HasValue)
            {
                return _backstageVisibile.Value;
            }
            int? cntFile = OfficeApplication?.GetFileCount(true);
            return !cntFile.HasValue || (cntFile.Value == 0);
        }
        #endregion public properties

        #region methods

        /// <summary>
        /// Falls back to the preferred server when none is given. With no server at all,
        /// SnapConnectOnDemand is started and this call returns iwOffline.
        /// </summary>
        public virtual IWEnumConnectionMode ConnectionMode(IWWeldaVoServer server = null)
        {
            if(server == null)
            {
                server = ServerMgr.PreferredServer;
            }

            if (server == null)
            {
                SnapConnectOnDemand();
            }

            if(server == null)
            {
                return IWEnumConnectionMode.iwOffline;
            }

            // An offline server gets a reachability check that may refresh the UI and token, and
            // IsConnected is read again afterwards, so a successful check can change the returned
            // mode.
            if (server.IsConnected == IWEnumConnectionMode.iwOffline)
            {
                IsServerReachable(server, true, true);
            }

            return server.IsConnected;
        }

        /// <summary>
        /// Returns null for an empty path or a file that is not on disk. Otherwise it prefers the
        /// server of the file's WDocument, then the server of its drive document profile.
        /// </summary>
        public virtual IWWeldaVoServer GetWeldaVoServerByFile(string file = null)
        {
            if (string.IsNullOrEmpty(file) || FileUtil.FileExists(file) != FileUtil.FileExistsResult.Exists)
            {
                return null;
            }
            
            // Creates or reuses the cache entry for the file; the cached Office document is then
            // disposed so only the profile data is kept.
            IWAddinFile addinFile = GetOrAddWAddinFile(null, file);
            // remove file object
            (addinFile as IWAddinFileCache)?.DisposeCachedOfficeDocument();

            IWDocument wDocument = addinFile?.WDocument;
            if (wDocument != null)
            {
                return wDocument.Server;
            }

            return addinFile?.DriveDocument?.DocumentProfile?.Server;
        }

        /// <summary>
        /// Same lookup as GetWeldaVoServerByFile, but returns the document itself and lets the
        /// caller skip adding to the cache.
        /// </summary>
        public IWDocument GetWDocumentFromObject(Object offObject, string file, bool addCache = true)
        {
            Com.weldaVo.IWAddinInterfaces.IWAddinFile af =  GetOrAddWAddinFile(offObject, file, addCache);

            (af as IWAddinFileCache)?.DisposeCachedOfficeDocument();
            
            return af?.WDocument;
        }

        /// <summary>
        /// Convenience overload that always adds the entry to the cache.
        /// </summary>
        public Com.weldaVo.IWAddinInterfaces.IWAddinFile GetOrAddWAddinFile(Object offObject, string file)
        {
            return GetOrAddWAddinFile(offObject, file, true);
        }

        public virtual Com.weldaVo.IWAddinInterfaces.IWAddinFile GetOrAddWAddinFile(Object officeObject, string fileName, bool addToCache)
        {
            // Dictionary.TryGetValue throws on a null key, so fileName must not be null; a missing
            // entry leaves the flag null.
            CloudReadOnlyMap.TryGetValue(fileName, out var isCloudOpenedAsReadOnly);

            return _wCachedFileManager.GetOrAddWAddinFile(officeObject, fileName, addToCache, isCloudOpenedAsReadOnly);
        }

        /// <summary>
        /// Resolves the server from the file path first; a null path or missing file yields a null
        /// server for IsServerReachable.
        /// </summary>
        public virtual bool IsServerReachableByFile(string file = null, bool canRefreshUI = true, bool refreshToken = true)
        {
            return IsServerReachable(GetWeldaVoServerByFile(file), canRefreshUI, refreshToken);
        }

        /// <summary>
        /// Defaults: UI refresh and token refresh both on.
        /// </summary>
        public virtual bool IsServerReachableByFile(Com.weldaVo.IWAddinInterfaces.IWAddinFile file)
        {
            return IsServerReachableByFile(file, true, true);
        }

        public virtual bool IsServerReachableByFile(Com.weldaVo.IWAddinInterfaces.IWAddinFile file, bool canRefreshUI)
        {
            return IsServerReachableByFile(file, canRefreshUI, true);
        }

        public virtual bool IsServerReachableByFile(Com.weldaVo.IWAddinInterfaces.IWAddinFile file,
                                    bool canRefreshUI, bool refreshToken)
        {
            // Uses the already cached document's server when present; otherwise it falls back to
            // the preferred server.
            var server = (file as IWAddinFileCache)?.CachedWDocument?.Server;
            if (server == null)
                server = ServerMgr.PreferredServer;
            return IsServerReachable(server, canRefreshUI, refreshToken);
        }

        #region event handling

        /// <summary>
        /// Posting instead of invoking directly defers the refresh until the UI thread's message
        /// loop reaches it, keeping the event source's thread free.
        /// </summary>
        private void FireChangeEvent(object sender, EventArgs e)
        {
            SendOrPostCallback callback = FireChangeEventCallback();

            _syncContext.Post(callback, null);
        }

        private SendOrPostCallback FireChangeEventCallback()
        {
            // Returns early when a refresh is already running or the host window is known to be
            // hidden; a null OfficeApplication does not count as hidden.
            return e =>
            {
                Log.Debug("ThisAddIn FireChangeEvent");
                if (_bInsideEventHandler
                    || (OfficeApplication?.Visible == false))
                {
                    return;
                }

                try
                {
                    _bInsideEventHandler = true;

                    // Should not refresh when BS is open

                    if (!BackStageVisible)
                    {
                        // Ribbon controls are invalidated only while the backstage is closed.
                        this.InvalidateweldaVoRibbonControls();
                    }
                    //handling the closing of the document that addin have done some operation on it

                    if (_handleCloseWithTimer && _aFilesNeed2Close.Count > 0)
                    {
                        // Pending closes are processed on this change event as well as on timer
                        // ticks.
                        this.OnHandlingPendingFiles(false);
                    }
                }
                catch (Exception ex)
                {
                    // Wrapping the all operation under this for safety.
                    // Noted that, if the following grouping scope, once it fell into an unhandled exception. 
                    // It would break the other grouping scopes. 
                    WProdCloudLog.PublishException(ExceptionType.Error, ex, nameof(FireChangeEvent));
                }
                finally
                {
                    // Cleared in finally so an exception cannot leave later change events blocked.
                    _bInsideEventHandler = false;
                }
            };
        }

        /// <summary>
        /// Monitor the files to be closed gracefully
        /// </summary>
        /// <param name="addinFile">File to be closed</param>
        public virtual void MonitorFiles2Close(Com.weldaVo.IWAddinInterfaces.IWAddinFile addinFile)
        {
            if (addinFile == null)
            {
                return;
            }
            Log.TraceEnter();

            lock (_thisLock)
            {
                if (_handleCloseWithTimer)
                {
                    // Stopping first keeps a tick from running while the dictionary is changed.
                    _monitorFileCloseTimer.Stop();

                    if (!string.IsNullOrEmpty(addinFile.FullName)
                    && FileUtil.FileExists(addinFile.FullName) == FileUtil.FileExistsResult.Exists)
                    {
                        Log.Debug("Monitor " + addinFile.FullName + " => close!");
                        string fn = addinFile.FullName.ToLowerInvariant();
                        if (!_aFilesNeed2Close.ContainsKey(fn))
                        {
                            _aFilesNeed2Close.Add(fn, addinFile);
                        }
                    }

                    if (_aFilesNeed2Close.Count > 0)
                    {
                        _monitorFileCloseTimer.Start();
                    }
                }
                else
                {
                    RemoveCachedFile(addinFile);
                    _toReleaseFile.AddFile(addinFile);
                }
            }

            Log.TraceExit("Trying to close file " + addinFile?.FullName);
        }

        /// <summary>
        /// Removes a file from the pending-close queue in timer mode; does nothing otherwise.
        /// </summary>
        public void RemoveTimerMonitoredFile(Com.weldaVo.IWAddinInterfaces.IWAddinFile addinFile)
        {
            if (_handleCloseWithTimer)
            {
                // The timer stays stopped if the queue was already empty, the file is null or the
                // queue ends up empty.
                _monitorFileCloseTimer.Stop();

                if (_aFilesNeed2Close != null && _aFilesNeed2Close.Count > 0 && addinFile != null)
                {
                    string fn = addinFile.FullName?.ToLowerInvariant();
                    if (!string.IsNullOrEmpty(fn)
                        && _aFilesNeed2Close.ContainsKey(fn))
                    {
                        _aFilesNeed2Close.Remove(fn);
                    }

                    if (_aFilesNeed2Close.Count > 0)
                    {
                        // Only the first entry returned by the enumerator is checked. Its server,
                        // from the WDocument or the drive document profile, must be reachable and
                        // the portable-file block must be off for the timer to restart.
                        Dictionary<string, IWAddinFile>.Enumerator enm = _aFilesNeed2Close.GetEnumerator();
                        enm.MoveNext();
                        KeyValuePair<string, IWAddinFile> itm = enm.Current;
                        
                        IWAddinFile finfo = itm.Value;
                        IWDocument profile = finfo?.WDocument ?? finfo?.DriveDocument?.DocumentProfile;
                        IWWeldaVoServer server = profile?.Server;
                        if (server != null
                            && server.IsReachable
                            && !_blockTimerOnClosingPortableFile)
                        {
                            _monitorFileCloseTimer.Start();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counterpart for the ToReleaseFiles mode; in timer mode this does nothing.
        /// </summary>
        public void RemoveMonitoredFile(Com.weldaVo.IWAddinInterfaces.IWAddinFile addinFile)
        {
            if (!_handleCloseWithTimer)
            {
                _toReleaseFile.RemoveFile(addinFile);
            }
        }

        #endregion event handling


        /// <summary>
        /// Both overloads delegate to the cache manager and return its result.
        /// </summary>
        public bool RemoveCachedFile(string fileName)
        {
            return _wCachedFileManager.RemoveFromCache(fileName);
        }

        public bool RemoveCachedFile(Com.weldaVo.IWAddinInterfaces.IWAddinFile addinFile)
        {
            return _wCachedFileManager.RemoveFromCache(addinFile);
        }

        /// <summary>
        /// Timer mode only; a null file is ignored and paths are keyed lower-cased, so a repeated
        /// path keeps its first entry.
        /// </summary>
        public virtual void AddFiles2Del(Com.weldaVo.IWAddinInterfaces.IWAddinFile addinFile)
        {
            if (!_handleCloseWithTimer || addinFile == null)
            {
                return;
            }

            string fn = addinFile.FullName.ToLowerInvariant();
            if (!_aFilesNeed2Del.ContainsKey(fn))
            {
                _aFilesNeed2Del.Add(fn, addinFile);
            }
        }

        /// <summary>
        /// Keeps the ribbon reference handed over by the host.
        /// </summary>
        public virtual void OnRibbonLoaded(IRibbonUI ribbon)
        {
            Log.TraceEnter();
            _ribbon = ribbon;
            Log.TraceExit();
        }

        /// <summary>
        /// Built-in IDs are resolved first: the server-status icon, the filter radio buttons, the
        /// top browse buttons and Reload. If none matches, the command's Picture is used, then a
        /// resource named by its ImageName, then ImageName as a file path. For
        /// "weldaVo.GetWServers", an online preferred server gives "Connect". A reachable server,
        /// or a null AllServers list, gives "Reachable", and anything else gives "Disconnect".
        /// </summary>
        public virtual Image GetWControlImage(string ribbonID)
        {
            if(string.IsNullOrEmpty(ribbonID))
            {
                return null;
            }

            object resBmp = null;

            if (string.Compare(ribbonID, "weldaVo.GetWServers", StringComparison.OrdinalIgnoreCase) == 0)
            {
                if(ServerMgr.PreferredServer != null
                    && ServerMgr.PreferredServer.IsConnected == IWEnumConnectionMode.eOnline)
                {
                    resBmp = Resources.ResourceManager.GetObject("Connect");
                }
                else if((ServerMgr.PreferredServer != null
                        && ServerMgr.PreferredServer.IsReachable)
                        || ServerMgr.AllServers == null)
                {
                    resBmp = Resources.ResourceManager.GetObject("Reachable");
                }
                else
                {
                    resBmp = Resources.ResourceManager.GetObject("Disconnect");
                }
            }

            // Each line pairs an ID with the filter value that marks its radio button selected; &&
            // binds tighter than ||, so the pairs need no parentheses.
            if (ribbonID == "imGrpOpenInfo.FilterTypeAll" && BSOpenFilter == IWEnumBackStageViewFilter.ENUM_VF_RECENT_DOCUMENTS_ALL ||
                        ribbonID == "imGrpOpenInfo.FilterTypeLimit" && BSOpenFilter == IWEnumBackStageViewFilter.ENUM_VF_RECENT_DOCUMENTS_LIMITED ||
                        ribbonID == "imGrpOpenInfo.FilterTypeAll" && BSOpenFilter == IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_ALL ||
                        ribbonID == "imGrpOpenInfo.FilterTypeLimit" && BSOpenFilter == IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_LIMITED ||
                        ribbonID == "imGrpOpenInfo.FilterTypeOffline" && BSOpenFilter == IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_LOCAL ||
                        ribbonID == "imGrpOpenInfo.FilterTypeOffline" && BSOpenFilter == IWEnumBackStageViewFilter.ENUM_VF_RECENT_DOCUMENTS_LOCAL ||
                        ribbonID == "imGrpSaveInfo.FilterTypeAll" && _enumBSSaveViewFilter == IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_ALL ||
                        ribbonID == "imGrpSaveInfo.FilterTypeLimit" && _enumBSSaveViewFilter == IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_LIMITED ||
                        ribbonID == "imGrpSaveInfo.FilterTypeOffline" && _enumBSSaveViewFilter == IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_LOCAL
                        )
            {
                resBmp = Resources.ResourceManager.GetObject("rdSelected");
            }
            else if (ribbonID == "imGrpOpenInfo.FilterTypeAll" ||
                                ribbonID == "imGrpOpenInfo.FilterTypeLimit" ||
                                ribbonID == "imGrpOpenInfo.FilterTypeOffline" ||
                                ribbonID == "imGrpSaveInfo.FilterTypeAll" ||
                                ribbonID == "imGrpSaveInfo.FilterTypeLimit" ||
                                ribbonID == "imGrpSaveInfo.FilterTypeOffline")
            {
                resBmp = Resources.ResourceManager.GetObject("rdUnselected");
            }

            if (ribbonID == "imTopButtons.BrowseDocuments")
            {
                // The None filter counts as the documents view, so this button is coloured before
                // any filter is picked.
                if (BSOpenFilter == IWEnumBackStageViewFilter.ENUM_VF_RECENT_DOCUMENTS_ALL ||
                    BSOpenFilter == IWEnumBackStageViewFilter.ENUM_VF_RECENT_DOCUMENTS_LOCAL ||
                    BSOpenFilter == IWEnumBackStageViewFilter.ENUM_VF_RECENT_DOCUMENTS_LIMITED ||
                    BSOpenFilter == IWEnumBackStageViewFilter.IWEnumBackStageViewFilter_None)
                {
                    resBmp = Resources.ResourceManager.GetObject("documents_color");
                }
                else
                {
                    resBmp = Resources.ResourceManager.GetObject("documents_gray");
                }
            }
            else if (ribbonID == "imTopButtons.BrowseFolders" || ribbonID == "imTopSaveButtons.BrowseFolders")
            {
                // On the save side, None counts as the folders view; on the open side only the
                // folder filter does.
                if ((ribbonID == "imTopButtons.BrowseFolders" &&
                   BSOpenFilter == IWEnumBackStageViewFilter.ENUM_VF_DOCUMENT_FOLDER) ||
                    (ribbonID == "imTopSaveButtons.BrowseFolders" &&
                        (_enumBSSaveViewFilter == IWEnumBackStageViewFilter.ENUM_VF_DOCUMENT_FOLDER ||
                            _enumBSSaveViewFilter == IWEnumBackStageViewFilter.IWEnumBackStageViewFilter_None)))
                {
                    resBmp = Resources.ResourceManager.GetObject("folder_color");
                }
                else
                {
                    resBmp = Resources.ResourceManager.GetObject("folder_gray");
                }
            }
            else if (ribbonID == "imTopButtons.BrowseMatters" ||
                           ribbonID == "imTopSaveButtons.BrowseMatters")
            {
                if ((ribbonID == "imTopButtons.BrowseMatters" &&
                                        (BSOpenFilter == IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_ALL ||
                                         BSOpenFilter == IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_LOCAL ||
                                         BSOpenFilter == IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_LIMITED))
                    ||
                     (ribbonID == "imTopSaveButtons.BrowseMatters" &&
                                        (_enumBSSaveViewFilter == IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_ALL ||
                                         _enumBSSaveViewFilter == IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_LOCAL ||
                                         _enumBSSaveViewFilter == IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_LIMITED)))
                {
                    resBmp = Resources.ResourceManager.GetObject("matters_color");
                }
                else
                {
                    resBmp = Resources.ResourceManager.GetObject("matters_gray");
                }
            }
            else if (ribbonID == "imTopButtons.BrowseFavorites")
            {
                if (BSOpenFilter == IWEnumBackStageViewFilter.ENUM_OPEN_VF_FAVORITES)
                {
                    resBmp = Resources.ResourceManager.GetObject("favorites_color");
                }
                else
                {
                    resBmp = Resources.ResourceManager.GetObject("favorites_gray");
                }
            }
            else if (ribbonID == "imGrpOpenInfo.Reload" || ribbonID == "imGrpSaveInfo.Reload")
            {
                resBmp = Resources.ResourceManager.GetObject("Reload");
            }

            // Icons are converted to bitmaps; any other resource is cast to Bitmap and made
            // transparent before it is returned.
            if (resBmp != null)
            {
                if (resBmp is Icon resIcon)
                {
                    return resIcon.ToBitmap();
                }
                else
                {
                    Bitmap resPic = (Bitmap)resBmp;
                    resPic.MakeTransparent();
                    return resPic;
                }
            }

            Image uriPic = null;
            // IDs with no command get no image.
            IWAddinBaseInterface3 comd = GetCommandByID(ribbonID, false);
            if (comd is null)
            {
                return null;
            }
            SetBaseInterface(ref comd, false, false);
            if (comd.Picture != null)
            {
                return comd.Picture as Image;
            }

            // A resource with the command's image name wins over a file of the same name.
            if (!string.IsNullOrWhiteSpace(comd.ImageName))
            {
                resBmp = Resources.ResourceManager.GetObject(comd.ImageName);
                if (resBmp != null)
                {
                    if (resBmp is Icon resIcon)
                    {
                        uriPic = resIcon.ToBitmap();
                    }
                    else
                    {
                        Bitmap resPic = (Bitmap)resBmp;
                        resPic.MakeTransparent();
                        uriPic = resPic;
                    }
                    return uriPic;
                }
            }

            // File.Exists returns false for a null or empty name, so a command without an image
            // name ends with null. Image.FromFile keeps the file open until the returned image is
            // disposed.
            if (uriPic == null && File.Exists(comd.ImageName))
            {
                Log.Debug("ribbonID : " + ribbonID + ", get image from file : " + comd.ImageName + ".");
                uriPic = Image.FromFile(comd.ImageName);
            }

            return uriPic;
        }
        #endregion methods
    }
}
