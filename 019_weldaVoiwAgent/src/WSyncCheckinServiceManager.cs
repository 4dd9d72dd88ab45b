using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using weldaVo.IWInterfaces;
using Com.weldaVo.iwCommandUtilities;
using weldaVo.iwObjects;
using weldaVo.Utilities;

namespace weldaVo.iwAgent
{
    /// <summary>
    /// Looks through the local copies (the work folder's Documents) every few minutes and when a
    /// program without the add-in reports one of them: a copy that differs from the server's
    /// content and that no program holds open is listed for upload. The list goes to the window
    /// whenever it changes. A "save and sync" request uploads the copy at once (a WFileSaveCmd
    /// link).
    /// </summary>
    public class WSyncCheckinServiceManager : WServiceManager
    {
        private readonly object _sync = new object();
        private Timer _timer;
        private string _listed = string.Empty;

        public WSyncCheckinServiceManager()
        {
            Name = "sync check-in service manager";
        }

        /// <summary>Local copies the user discarded from the list, by path, with the content mark they had then.</summary>
        private static readonly Dictionary<string, string> _discarded = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public override bool Start()
        {
            if (!Running)
            {
                WStatusReportServiceManager.NonIntegratedRequestReceived += OnNonIntegratedRequest;
                int interval = WAgentServiceIntervals.GetValue(WAgentServiceIntervalType.SyncCheckin);
                _timer = new Timer(_ => Scan(), null, WAgentServiceIntervals.GetValue(WAgentServiceIntervalType.Delay), interval);
                Running = true;
            }
            return Running;
        }

        public override bool Stop()
        {
            if (Running)
            {
                WStatusReportServiceManager.NonIntegratedRequestReceived -= OnNonIntegratedRequest;
                _timer.Dispose();
                _timer = null;
                Running = false;
            }
            return !Running;
        }

        private void OnNonIntegratedRequest(WIPCNonIntegratedRequest request)
        {
            Log.Info($"{request.RequestActivity} for {request.FilePath} opened in {request.OpenProcName}");
            if (request.RequestActivity == WIPCActivityType.SaveSyncRequest)
            {
                IWDocument document = StaticMethods.WDocumentManager_GetWObjectFromPath(request.FilePath);
                if (document != null)
                {
                    VelveMexProcess.Start(Link(document, "WFileSaveCmd"));
                }
            }
            Scan();
        }

        /// <summary>Lists the changed local copies no program holds open; tells the window when the list changed.</summary>
        public void Scan()
        {
            try
            {
                lock (_sync)
                {
                    var items = new List<WSyncCheckinUploadDetail>();
                    foreach (string path in Directory.GetFiles(SysWorkFolder.DocumentRoot, "*", SearchOption.AllDirectories))
                    {
                        IWDocument document = path.EndsWith(".prf", StringComparison.OrdinalIgnoreCase) ? null : StaticMethods.WDocumentManager_GetWObjectFromPath(path);
                        if (document == null || !WDocumentManager.IsWorkSiteFileModified(document, WServerMgr.Instance.Options, false))
                        {
                            continue;
                        }
                        string hash = Mark(path);
                        bool wasDiscarded;
                        lock (_discarded)
                        {
                            wasDiscarded = _discarded.TryGetValue(path, out string discarded) && discarded == hash;
                        }
                        if (wasDiscarded || StaticMethods.FileUtil_WhoIsLocking(path).Length > 0)
                        {
                            continue;
                        }
                        items.Add(new WSyncCheckinUploadDetail
                        {
                            ID = document.ID,
                            Name = Path.GetFileName(path),
                            FilePath = path,
                            Hash = hash,
                            OpenIWL = Link(document, "WShellFileOpenCmd"),
                            UploadIWL = Link(document, "WFileCheckinCmd")
                        });
                    }
                    string listed = string.Join("|", items.Select(i => i.FilePath + "#" + i.Hash));
                    if (listed == _listed)
                    {
                        return;
                    }
                    _listed = listed;
                    InvokeDisplayMessage(new WSyncCheckinEventArgs
                    {
                        ActivityType = WIPCActivityType.SyncCheckin,
                        MessageId = SyncCheckinPresenterTypes.Upload.ToString(),
                        UploadDetails = new WSyncCheckinUploadDetails { Items = items.ToArray() }
                    });
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, ex, "sync check-in scan");
            }
        }

        /// <summary>Keeps the copy off the list until it changes again.</summary>
        public static void Discard(string path)
        {
            lock (_discarded)
            {
                _discarded[path] = Mark(path);
            }
        }

        /// <summary>What tells one state of a file from the next: its write time and length.</summary>
        private static string Mark(string path)
        {
            var file = new FileInfo(path);
            return file.Exists ? $"{file.LastWriteTimeUtc.Ticks}:{file.Length}" : string.Empty;
        }

        private static string Link(IWDocument document, string verb)
        {
            return new IWLink(document.ServerName, document.Database, document.DocNum, document.VersionNumber).AppendCommand(verb).ToString();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Stop();
            }
            base.Dispose(disposing);
        }
    }
}
