/*
 * Keeps plugin, configuration and cache downloads current for known servers from a background
 * monitor task. Requests from other processes arrive over a named pipe and land in DownloadQueue,
 * guarded by _sync. The monitor seeds the queue from the known servers, then wakes on a stop
 * signal, a queued-host signal or the DownloadInterval timeout. On each wake it holds the
 * cross-process access lock while it logs into due servers, runs their downloads and logs them
 * out. Stop signals the monitor and waits briefly for its exit before closing the pipe.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Linq;

using weldaVo.Utilities;
using weldaVo.IWInterfaces;
using weldaVo.iwCommands;
using weldaVo.iwObjects;
using iwZipHttpServer;
using System.Collections.Concurrent;

namespace weldaVo.iwAgent
{
	public class WDownloadServiceManager : WServiceManager
	{
		protected object _sync;

		/// <summary>
		/// _stopMonitorHandle ends the monitor loop, _exitMonitorHandle tells Stop the loop has
		/// finished, and _hostQueuedHandle wakes the loop early for a newly queued host.
		/// </summary>
		protected AutoResetEvent _stopMonitorHandle;
		protected AutoResetEvent _exitMonitorHandle;
		protected AutoResetEvent _hostQueuedHandle;

		/// <summary>
		/// Keys are URLs with trailing slashes removed and lowercased; DateTime.MinValue marks a
		/// host not yet processed, which the next pass always picks up.
		/// </summary>
		protected Dictionary<string, DateTime> DownloadQueue { get; set; }

		/// <summary>
		/// Milliseconds: used both as the monitor wait timeout and as the minimum age before a host
		/// is processed again.
		/// </summary>
		protected int DownloadInterval { get; set; }
		protected int CacheFilesDownloadInterval { get; set; }

		protected int ExitInterval { get; set; } = 5000; //5 seconds

		private WIPCServer Server { get; set; }

		/// <summary>
		/// Per RestService.ServerUrl, the last time CacheManager.CacheFiles ran; used only in
		/// UpdateServerDownloads, without _sync.
		/// </summary>
		private Dictionary<string,DateTime> _lastCacheFileDownloadTimes;
		

		public WDownloadServiceManager() : base()
		{
			Name = "configuration download service manager";
			Server = new WIPCServer("weldaVo Work download service pipe");
			Server.ReceivedMessage += Server_ReceivedMessage;
			_sync = new object();
			DownloadQueue = new Dictionary<string, DateTime>(); ;
			DownloadInterval = WSettings.DownloadConfigsInterval;
			CacheFilesDownloadInterval = WSettings.CacheFilesDownloadInterval;
			_stopMonitorHandle = new AutoResetEvent(false);
			_exitMonitorHandle = new AutoResetEvent(false);
			_hostQueuedHandle = new AutoResetEvent(false);
			_lastCacheFileDownloadTimes = new Dictionary<string, DateTime>();
		}


		private bool disposedValue;
		protected override void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					_stopMonitorHandle.Dispose();
					_exitMonitorHandle.Dispose();
					_hostQueuedHandle.Dispose();
					Server.Dispose();
					_stopMonitorHandle = null;
					_exitMonitorHandle = null;
					_hostQueuedHandle = null;
					Server = null;
				}
				disposedValue = true;
			}
			base.Dispose(disposing);
		}

		protected void Server_ReceivedMessage(WIPCMessageBase message)
		{
			Log.Info("received download request");

			if (message is WIPCDownloadRequest)
			{
				OnReceivedMessage(message as WIPCDownloadRequest);
			}
			else
			{
				Log.Error($"received un-supported message: {message.TypeFullName}");
			}
		}

		private void OnReceivedMessage(WIPCDownloadRequest message)
		{
			// Requests sent by this same process are ignored.
			if (message.SenderProcId == VelveMexProcess.GetCurrentProcess().Id)
			{
				return;
			}

			// Wakes the monitor when the host was newly queued or reset by DownloadNow, or is
			// queued but never processed; a host already processed and not reset waits for its
			// interval.
			if (AddToDownloadQueue(message) || !IsDownloadProcessed(message.HostUrl))
			{
				_hostQueuedHandle.Set();
			}
		}

		/// <summary>
		/// Returns true only when the host is added for the first time or, already present, is
		/// reset to DateTime.MinValue because the request asks for an immediate download.
		/// </summary>
		private bool AddToDownloadQueue(WIPCDownloadRequest message)
		{
			Log.TraceEnter();
			bool ret = false;

			lock (_sync)
			{
				if (!IsInDownloadQueue(message.HostUrl))
				{
					Log.Debug($"added server '{message.HostUrl}' to the download queue");
					AddToDownloadQueue(message.HostUrl, DateTime.MinValue);
					ret = true;
				}
				else if (message.DownloadNow)
				{
					Log.Debug($"reset server '{message.HostUrl}' download timestamp");
					UpdateDownloadQueue(message.HostUrl, DateTime.MinValue);
					ret = true;
				}
			}

			Log.TraceExit(ret.ToString());

			return ret;
		}

		private void AddToDownloadQueue(string url, DateTime dt)
		{
			DownloadQueue.Add(url.TrimEnd('/').ToLowerInvariant(), dt);
		}

		private bool IsInDownloadQueue(string url)
		{
			return DownloadQueue.ContainsKey(url.TrimEnd('/').ToLowerInvariant());
		}

		private void UpdateDownloadQueue(string url, DateTime dt)
		{
			DownloadQueue[url.TrimEnd('/').ToLowerInvariant()] = dt;
		}

		private bool IsDownloadProcessed(string url)
		{
			string key = url.TrimEnd('/').ToLowerInvariant();

			if (DownloadQueue.ContainsKey(key))
			{
				DateTime dt = DownloadQueue[url.TrimEnd('/').ToLowerInvariant()];
				Log.Debug($"the server '{url}' existed in the download queue, download last processed : {dt}.");

				return dt != DateTime.MinValue;
			}
			return false;
		}

		public override bool Start()
		{
			Log.TraceEnter();

			if (!Running)
			{
				_stopMonitorHandle.Reset();
				_exitMonitorHandle.Reset();
				_hostQueuedHandle.Reset();
				Running = Server.Start();

				if (Running)
				{
					StartMonitor();
				}
			}

			Log.TraceExit(Running.ToString());

			return Running;
		}

		public override bool Stop()
		{
			Log.TraceEnter();

			if (Running)
			{
				_stopMonitorHandle.Set();
				// Waits at most ExitInterval for MonitorProc to signal its exit; if a pass is
				// still running, the pipe is stopped regardless.
				_exitMonitorHandle.WaitOne(ExitInterval);
				Running = !Server.Stop();
			}

			Log.TraceExit((!Running).ToString());

			return !Running;
		}

		private void StartMonitor()
		{
			VelveMexTask.Run_Async(() =>
			{
				MonitorProc();
			});
		}

		protected void MonitorProc()
		{
			Log.TraceEnter();

			try
			{
				CheckServerList();

				while (!WaitForStop())
				{
					// Each pass takes the semaphore shared by name across processes, waiting up to
					// ten minutes; when it is not obtained the pass is skipped and the loop waits
					// again.
					using (WAgentServerAccessLock l = new WAgentServerAccessLock())
					{
						bool locked = false;
						try
						{
							locked = l.Lock(600000);
							if (locked)
							{
								ProcessDownloadQueue();
							}
						}
						catch (Exception ex)
						{
							WProdCloudLog.PublishException(ExceptionType.Unknown, ex, nameof(ProcessDownloadQueue));
						}
						finally
						{
							if (locked)
							{
								l.Release();
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				WProdCloudLog.PublishException(ExceptionType.Unknown, ex, nameof(MonitorProc));
			}
			finally
			{
				_exitMonitorHandle.Set();
			}

			Log.TraceExit();
		}

		protected virtual void CheckServerList()
		{
			Log.TraceEnter();

			try
			{
				if (WServerMgr.Instance.AllServers == null)
				{
					bool found = false;

					// A process named iwsingleton in this session ends this method without
					// connecting, so the queue stays empty until a pipe request arrives.
					IfVelveMexProcess[] processes = VelveMexProcess.GetProcessesByName("iwsingleton");

					if (processes != null && processes.Any())
					{
						int sessionId = VelveMexProcess.GetCurrentProcess().SessionId;

						foreach (IfVelveMexProcess process in processes)
						{
							if (process.SessionId == sessionId)
							{
								found = true;

								break;
							}
						}
					}

					if (found)
					{
						// there is UI process running, exit and leave the point of control to other process
						Log.TraceExit();

						return;
					}

					// Otherwise it connects here with visible UI, inside a popup monitor that is
					// started before the command and stopped after it.
					WConnectCmd connect = new WConnectCmd();
					connect.Initialize(new WContextItems());
					connect.IsUIVisible = true;

					using (IfWPopupMonitor monitor = WPopupMonitor.CreateInstance())
					{
						monitor.Start();
						connect.Execute();
						monitor.Stop();
					}

					if (WServerMgr.Instance.AllServers != null)
					{
						lock (_sync)
						{
							// Only the first server of the new list is queued, and the signal
							// makes the monitor's first wait return at once instead of after
							// DownloadInterval.
							AddToDownloadQueue(WServerMgr.Instance.AllServers.Item(0).RestHostUrl, DateTime.MinValue);
						}

						_hostQueuedHandle.Set();
					}
				}
				else
				{
					// Servers already known are all queued without a signal, so the first pass
					// runs after one DownloadInterval unless a request arrives first.
					foreach (IWWeldaVoServer server in WServerMgr.Instance.AllServers)
					{
						lock (_sync)
						{
							// Add throws on a normalized URL that is already queued; the outer
							// catch then publishes it and the remaining servers are not queued.
							AddToDownloadQueue(server.RestHostUrl, DateTime.MinValue);
						}
					}
				}
			}
			catch (Exception e)
			{
				WProdCloudLog.PublishException(ExceptionType.Unknown, e, "CheckServerList");
			}

			Log.TraceExit();
		}

		protected virtual void ProcessDownloadQueue()
		{
			Log.TraceEnter();

			List<string> urlList = new List<string>();

			lock (_sync)
			{
				// Add 2 seconds to now in case local clock is much slower than file server clock
				DateTime base_dt = DateTime.Now.AddSeconds(2);
				foreach (KeyValuePair<string, DateTime> kvp in DownloadQueue)
				{
					TimeSpan ts = base_dt - kvp.Value;

					// A host is due when its timestamp is at least DownloadInterval before now
					// plus two seconds. For example, with 60000, a host processed 59 s ago gives
					// 61 s and is due, and MinValue entries are always due.
					if (ts.TotalMilliseconds >= DownloadInterval)
					{
						urlList.Add(kvp.Key);
					}
				}
			}

			if (!urlList.Any())
			{
				Log.TraceExit("no server to check, done");

				return;
			}

			List<IWWeldaVoServer> serverList = new List<IWWeldaVoServer>();

			foreach (string url in urlList)
			{
				IWWeldaVoServer server = WServerMgr.Instance.GetServerByUrl(url);

				if (server == null)
				{
					// try again
					VelveMexThread.Sleep(3000);
					server = WServerMgr.Instance.GetServerByUrl(url);
				}

				// Only reachable servers whose AutoLogin returns 0 are processed and stamped;
				// others keep their old timestamp and are picked again on the next pass.
				if (server != null && server.IsReachable && server.AutoLogin(out int ret, out string msg, true) == 0)
				{
					serverList.Add(server);

					lock (_sync)
					{
						UpdateDownloadQueue(url, DateTime.Now);
					}
				}
			}

			if (!serverList.Any())
			{
				Log.Error($"failed to connect any server, abort the operation");
				Log.TraceExit();

				return;
			}

			foreach (IWWeldaVoServer server in serverList)
			{
				Log.Debug($"update downloads from server {server.Display_name}");
				UpdateServerDownloads(server);
			}

			//logout servers
			foreach (IWWeldaVoServer server in serverList)
			{
				Log.Debug("Logout server " + server.Display_name);
				server.Logout();
			}

			Log.TraceExit();
		}

		protected virtual void UpdateServerDownloads(IWWeldaVoServer wServer)
		{
			Log.TraceEnter();

			// Each download step has its own try, so a failure in one is published and the rest
			// still run; the steps share the process id and a cookie carrying the server.
			try
			{
				int procId = VelveMexProcess.GetCurrentProcess().Id;

				WAdministrativeDownloadCookie fsCookie = new WAdministrativeDownloadCookie()
				{
					Server = wServer
				};

				//Plugin Download
				try
				{
					WPluginDownload obj = new WPluginDownload()
					{
						IgnoreTimeThreshold = true
					};

					obj.ExecuteDownload(procId, fsCookie);
				}
				catch (Exception e)
				{
					WProdCloudLog.PublishException(ExceptionType.Unknown, e, nameof(WPluginDownload));
				}

				//Config Files Download
				try
				{
					WConfigDownloader configDownloader = new WConfigDownloader(wServer.RestService, wServer.Display_name);
					configDownloader.ExecuteDownload();
				}
				catch (Exception e)
				{
					WProdCloudLog.PublishException(ExceptionType.Unknown, e, nameof(WConfigDownloader));
				}

				//Caption Config
				try
				{
					WCaptionConfig obj = new WCaptionConfig(wServer.RestService, wServer.Display_name)
					{
						IgnoreTimeThreshold = true
					};

					obj.ExecuteDownload(procId, fsCookie);
				}
				catch (Exception e)
				{
					WProdCloudLog.PublishException(ExceptionType.Unknown, e, nameof(WCaptionConfig));
				}

				//Sys Config Download
				try
				{
					WSysConfig obj = new WSysConfig(wServer.RestService, wServer.Display_name)
					{
						IgnoreTimeThreshold = true
					};

					obj.ExecuteDownload(procId, fsCookie);
				}
				catch (Exception e)
				{
					WProdCloudLog.PublishException(ExceptionType.Unknown, e, nameof(WSysConfig));
				}

				//Types Mapping
				try
				{
					WTypesMapping obj = new WTypesMapping(wServer.RestService, wServer.Display_name)
					{
						IgnoreTimeThreshold = true
					};

					obj.ExecuteDownload(procId, fsCookie);
				}
				catch (Exception e)
				{
					WProdCloudLog.PublishException(ExceptionType.Unknown, e, nameof(WTypesMapping));
				}
				
				try
				{
					var serverUrl = wServer.RestService.ServerUrl;
					// Cache files are fetched at most once per CacheFilesDownloadInterval
					// milliseconds per RestService.ServerUrl, which is not normalized like the
					// queue keys; the first call for a URL always fetches.
					if (!_lastCacheFileDownloadTimes.ContainsKey(serverUrl) || (DateTime.Now - _lastCacheFileDownloadTimes[serverUrl]).TotalMilliseconds >= CacheFilesDownloadInterval)
					{
						CacheManager.CacheFiles(wServer.RestService);
						_lastCacheFileDownloadTimes[serverUrl] = DateTime.Now;
					}
				}
				catch (Exception e)
				{
					WProdCloudLog.PublishException(ExceptionType.Unknown, e, "iwZipHttpServer.CacheManager");
				}
			}
			catch (Exception e)
			{
				WProdCloudLog.PublishException(ExceptionType.Unknown, e, "UpdateServerDownloads");
			}
			Log.TraceExit();
		}

		protected virtual bool WaitForStop()
		{
			WaitHandle[] handles = new WaitHandle[] {_stopMonitorHandle, _hostQueuedHandle};

			// Returns true only for the stop handle at index 0; a queued-host signal or the
			// DownloadInterval timeout returns false and starts another pass.
			return WaitHandle.WaitAny(handles, DownloadInterval) == 0;
		}
	}
}
