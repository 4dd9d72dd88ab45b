/*
 * Reacts to Microsoft Project application events for the add-in: window activation, startup and
 * shutdown, new and opened projects, and before-close, before-print, before-save and after-save.
 * Most handlers first check the commands manager. When EnterOfficeEventHandling returns a positive
 * count they hold its Office event lock and leave it on every exit. They classify the project
 * through GetOrAddWAddinFile by file type and notify plug-ins through WPlugInHost. Saved online
 * projects are queued by lowercase full name in a post-save list, paired with a profile cache, and
 * a one-shot post-close timer reruns UpdatePostSaveFile until the list drains. A second one-shot
 * timer merges ribbon refreshes. OnShutdown clears the manager, and the null guards then make
 * later handlers return early.
 */
using Com.weldaVo.IWAddinInterfaces;
using Com.weldaVo.iwCommandUtilities;
using Com.weldaVo.WorkOfficeAddIn.Patcher;
using weldaVo.Common.Properties;
using weldaVo.iwObjects;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using weldaVo.Work.Integration.Objects;
using weldaVo.Work.Tools;
using Microsoft.Office.Interop.MSProject;
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Project = Microsoft.Office.Interop.MSProject.Project;
namespace Com.weldaVo.WorkOfficeAddIn
{
	public partial class ConnectProject : IDisposable
	{
		public void Application_WindowDeactivate(Window deactivatedWindow)
		{
			// After OnShutdown sets the manager to null, window events arriving during teardown
			// stop here.
			if (this._wsCmdMgr == null)
			{
				return;
			}
			// The lock is owned only when the count is positive, so LeaveOfficeEventHandling is
			// called under that same condition; a nested entry leaves the outer owner's lock
			// alone.
			bool locked = this._wsCmdMgr.EnterOfficeEventHandling() > 0;
			// Passing null clears both the last active project and its name, because no window is
			// active between deactivate and the next activate.
			this.SetLastActiveFile(null);
			ComUtil.ComRelease(deactivatedWindow);
			// The UI timer stops itself on each tick, so several window switches before it fires
			// produce a single ribbon refresh.
			this._updateUITimer.Start();
			if (locked)
			{
				this._wsCmdMgr.LeaveOfficeEventHandling();
			}
		}

		public void Application_WindowActivate(Window activatedWindow)
		{
			if (this._wsCmdMgr == null)
			{
				return;
			}
			bool locked = this._wsCmdMgr.EnterOfficeEventHandling() > 0;
			// The active project is read through the window's Application before the window's COM
			// reference is released below.
			this.SetLastActiveFile(activatedWindow.Application.ActiveProject);
			pRibbon projectRibbon = this._pjThisAddIn.Ribbon;
			if (projectRibbon != null)
			{
				projectRibbon.UpdateCustomTaskPane(activatedWindow.Application.ActiveProject);
			}
			ComUtil.ComRelease(activatedWindow);
			this._updateUITimer.Start();
			if (locked)
			{
				this._wsCmdMgr.LeaveOfficeEventHandling();
			}
		}

		internal void OnStartup()
		{
			Log.Info(string.Format("On Startup, PID {0}", Process.GetCurrentProcess().Id));
			Log.TraceEnter(0);
			DateTime now = DateTime.Now;
			if (this._wsCmdMgr == null)
			{
				Log.TraceExit("CommandsManager is null.", 0);
				return;
			}
			// Visibility gates both blocks: when Project runs hidden, projects already open at
			// load are neither checked nor registered.
			BaseOfficeAppPatcher.AddDoNotDisableLlst(this._pjThisAddIn.Application);
			if (this._pjThisAddIn.Application.Visible)
			{
				this.CheckOpenedDocumentOnStartup();
			}
			if (this._pjThisAddIn.Application.Visible && this._pjThisAddIn.Application.Projects.Count > 0)
			{
				foreach (object obj in this._pjThisAddIn.Application.Projects)
				{
					Project project = (Project)obj;
					// The test reads the application's active window, not one owned by this
					// project, so it gives the same result for every project in the loop.
					if (project.Application.Visible && project.Application.ActiveWindow != null && project.Application.ActiveWindow.Visible)
					{
						IWAddinFile orAddWAddinFile = this._wsCmdMgr.GetOrAddWAddinFile(project, project.FullName);
						IWCommandExecuteStatus executeStatus = IWCommandExecuteStatus.None;
						IWAddinFile newFile;
						IWAddinDetectConflictWithDrive detectConflict;
						bool activeFileClosed;
						// IW_ATTEMPT_EDIT is passed whatever the project's read-only state;
						// newFile receives the file the manager settled on, which may differ from
						// the one passed in, and that file is what the open event reports.
						this._wsCmdMgr.HandleOpenedFile(orAddWAddinFile, ref executeStatus, IWEnumAttemptFileOperation.IW_ATTEMPT_EDIT, out newFile, out detectConflict, out activeFileClosed);
						this.RaiseOfficeFileOpenEvent(newFile);
					}
				}
			}
			Log.TraceExit(string.Format("Automation: OnStartup, time : {0} ms", (DateTime.Now - now).TotalMilliseconds), 0);
		}

		/// <summary>
		/// Fires OnOfficeFileOpened for the file the manager returned, and only when that file
		/// resolves to a Project.
		/// </summary>
		private void RaiseOfficeFileOpenEvent(IWAddinFile outNewFile)
		{
			// Copying the event to a local first means a handler removed between the null check
			// and the call cannot cause a null invocation.
			OnOfficeFileOpenHandler onOfficeFileOpen = this.OnOfficeFileOpened;
			// A file with no live Office object gets the application's document for its full name
			// attached as its cached document, and Object is read again on the next line.
			if (outNewFile != null && outNewFile.Object == null)
			{
				IWOfficeApplication officeApplication = this._wsCmdMgr.OfficeApplication;
				IWOfficeDocument cachedOfficeDocument = (officeApplication != null) ? officeApplication.GetOfficeDocument(outNewFile.FullName, false) : null;
				((IWAddinFileCache)outNewFile).CachedOfficeDocument = cachedOfficeDocument;
			}
			Project project = ((outNewFile != null) ? outNewFile.Object : null) as Project;
			if (project != null)
			{
				if (onOfficeFileOpen != null)
				{
					onOfficeFileOpen(this, new OfficeDocumentCallbackEventArgs(project, project.FullName));
				}
				((IWAddinFileCache)outNewFile).DisposeCachedOfficeDocument();
			}
		}

		/// <summary>
		/// Looks only at the active project, and hands it on only when it is a SmartDocument with a
		/// live object shown in a visible window; any failure is published as critical and not
		/// rethrown, so startup goes on.
		/// </summary>
		private void CheckOpenedDocumentOnStartup()
		{
			Log.TraceEnter(0);
			try
			{
				IWAddinFile iwaddinFile = null;
				if (this._pjThisAddIn.Application.Projects.Count > 0)
				{
					Project activeProject = this._pjThisAddIn.Application.ActiveProject;
					if (activeProject != null)
					{
						iwaddinFile = this._wsCmdMgr.GetOrAddWAddinFile(activeProject, activeProject.FullName);
						if (iwaddinFile != null && iwaddinFile.Object != null && activeProject.Application.ActiveWindow != null && activeProject.Application.ActiveWindow.Visible && iwaddinFile.FileType == EnumFileType.SmartDocument)
						{
							this.HandleOpenedSmartDocumentOnStartup(iwaddinFile);
						}
					}
				}
			}
			catch (Exception e)
			{
				WProdCloudLog.PublishException(ExceptionType.Critical, e, "HandleOpenedDocumentOnStartup");
			}
			Log.TraceExit(0);
		}

		private void HandleOpenedSmartDocumentOnStartup(IWAddinFile addinFile)
		{
			Log.TraceEnter(0);
			IWCommandExecuteStatus executeStatus = IWCommandExecuteStatus.None;
			IWAddinFile iwaddinFile;
			// executeStatus returns FileClosed when the manager swapped in another file; the
			// original is then closed by name, and only if a replacement file actually came back.
			this._wsCmdMgr.HandleOpenedSmartDocument(addinFile, ref executeStatus, out iwaddinFile);
			if (executeStatus == IWCommandExecuteStatus.FileClosed && iwaddinFile != null)
			{
				this._wsCmdMgr.OfficeApplication.CloseFile(addinFile.FullName);
			}
			Log.TraceExit(0);
		}

		internal void OnShutdown()
		{
			Log.Info(string.Format("On Shutdown, PID {0}", Process.GetCurrentProcess().Id));
			Log.TraceEnter(0);
			// RequestShutdown and CloseAllFiles share one try, so if the first throws, the second
			// is skipped; the manager's own OnShutdown below runs in either case.
			try
			{
				if (this._wsCmdMgr != null)
				{
					this._wsCmdMgr.RequestShutdown();
				}
				BaseOfficeAppPatcher.CloseAllFiles(this._pjThisAddIn.Application);
			}
			catch (Exception e)
			{
				WProdCloudLog.PublishException(ExceptionType.Critical, e, "OnShutdown");
			}
			if (this._wsCmdMgr != null)
			{
				this._wsCmdMgr.OnShutdown();
			}
			// Every handler checks this field for null, so clearing it turns later Office events
			// into no-ops.
			this._wsCmdMgr = null;
			Log.TraceExit(0);
		}

		/// <summary>
		/// Runs for online files from TrackProjectBeforeClose. It backs up the profile and puts the
		/// file under close monitoring, but only when the resolved document name maps to a known
		/// server.
		/// </summary>
		protected virtual void RequestCloseBasedOnDocStatus(IWAddinFile addinFile)
		{
			if (this._wsCmdMgr == null || addinFile == null || addinFile.Object == null)
			{
				return;
			}
			Project project = addinFile.Object as Project;
			if (project == null)
			{
				return;
			}
			Log.Debug(string.Format("RequestCloseBasedOnDocStatus: {0}", project.FullName), 0);
			// The name is resolved through the patcher, not project.FullName, and that resolved
			// name is what the server lookup uses; the profile backup below still uses FullName.
			string documentFullName = BaseOfficeAppPatcher.GetDocumentFullName(this._pjThisAddIn.Application, null, project);
			if (this._wsCmdMgr.GetWeldaVoServerByFile(documentFullName) == null)
			{
				return;
			}
			WDocProfileManager.BackupDocumentProfile(project.FullName);
			this._wsCmdMgr.MonitorFiles2Close(addinFile);
		}

		/// <summary>
		/// Before-close pipeline. It filters through ShouldHandleFileOnClose, lets plug-ins cancel,
		/// passes only Online and Offline files to ActiveModeFileCloseHelper and the extensibility
		/// callback, and saves declared records as a new version before tracking the close.
		/// </summary>
		private void Application_ProjectBeforeClose(Project pj, EventInfo Info)
		{
			Log.TraceEnter(0);
			string fullName = string.Empty;
			IWAddinFile iwaddinFile = null;
			if (this._wsCmdMgr == null || pj == null)
			{
				Log.TraceExit("pj should not be null.", 0);
				return;
			}
			bool locked = this._wsCmdMgr.EnterOfficeEventHandling() > 0;
			try
			{
				// Files this method won't handle still go to plug-ins, so they can cancel the
				// close of any project.
				if (!this.ShouldHandleFileOnClose(pj, out iwaddinFile) || iwaddinFile == null)
				{
					Raise_PluginBeforeCloseEvent(pj, (iwaddinFile != null) ? iwaddinFile.WDocument : null, Info);
					Log.TraceExit("Will not handle file " + pj.FullName + ".", 0);
					return;
				}
				fullName = BaseOfficeAppPatcher.GetDocumentFullName(this._pjThisAddIn.Application, null, pj);
				if (string.IsNullOrEmpty(fullName))
				{
					Raise_PluginBeforeCloseEvent(pj, iwaddinFile.WDocument, Info);
					Log.Warn("Should not happen: Unable to get file full name. " + pj.Name + ".");
					Log.TraceExit("Unable to get file full name.", 0);
					return;
				}
				// A project that is closing no longer needs post-save processing, so its pending
				// entry is dropped first.
				this.RemoveDocumentFromPostSave(pj);
				IWDocument wdocument = iwaddinFile.WDocument;
				// When Project has already cancelled the close, plug-ins are not asked, so they
				// cannot overturn that cancel.
				if (!Info.Cancel)
				{
					Raise_PluginBeforeCloseEvent(pj, wdocument, Info);
				}
				// An unsupported file that was never saved (empty Path) goes on. Any file without
				// a profile stops here, and the post-close timer starts only when there is a
				// profile for UpdatePostSaveFile to act on.
				if (Info.Cancel || (iwaddinFile.FileType == EnumFileType.Unsupported && !string.IsNullOrEmpty(pj.Path)) || wdocument == null)
				{
					if (wdocument != null)
					{
						this._postCloseTimer.Start();
					}
					Log.TraceExit(string.Format("Will not handle unsupported file type: {0} for {1}.", iwaddinFile.FileType, pj.FullName), 0);
					return;
				}
				if (iwaddinFile.FileType != EnumFileType.Online && iwaddinFile.FileType != EnumFileType.Offline)
				{
					if (wdocument != null)
					{
						this._postCloseTimer.Start();
					}
					Log.TraceExit(string.Format("Will not handle closing file {0} due to its type {1} is no currently supported.", fullName, iwaddinFile.FileType), 0);
					return;
				}
				bool canDocClose = false;
				bool isDocSaved = false;
				bool cancel = Info.Cancel;
				// pj is passed by reference and may be replaced, so the add-in file is looked up
				// again for whatever project comes back.
				this.ActiveModeFileCloseHelper(ref canDocClose, ref isDocSaved, ref pj, ref cancel);
				iwaddinFile = this._wsCmdMgr.GetOrAddWAddinFile(pj, pj.FullName);
				// _requestPjCloseOnExit counts ProjectBeforeSave calls with a null project. After
				// two or more in a row (for example on application exit), a cancel from the helper
				// is ignored and the close goes ahead.
				if (cancel && this._requestPjCloseOnExit < 2)
				{
					Info.Cancel = true;
					Log.TraceExit("Close " + fullName + " canceled.", 0);
					return;
				}
				if (Log.IsDebugEnabled)
				{
					// This modified check runs only for debug logging and does not change what
					// happens.
					bool modified = !pj.Saved;
					if (!modified)
					{
						modified = WDocumentManager.IsWorkSiteFileModified(fullName, this._wsCmdMgr.WOptions, false);
					}
					Log.Debug(string.Format("BeforeClose : name : {0} has been changed = {1}.", fullName, modified), 0);
				}
				IWEnumCallbackStatusType callbackStatus;
				this._wsCmdMgr.GetAddinCommandExtensibility().Fire_DocumentBeforeClose(pj, this._wsCmdMgr.WOptions, this._wsCmdMgr.ContextItems, out callbackStatus);
				Log.Debug(string.Format("BeforeClose: - WeldaVo IWEnumCallbackStatusType's status :{0}", callbackStatus), 0);
				if (callbackStatus == IWEnumCallbackStatusType.Cancel)
				{
					Log.Debug(string.Format("Closing the project : {0} has been canceled.", fullName), 0);
					Info.Cancel = true;
					if (iwaddinFile.WDocument != null)
					{
						this._postCloseTimer.Start();
					}
					Log.TraceExit("Will not handle closing file " + fullName + " due to DocumentBeforeClose event canceled.", 0);
					return;
				}
				// Both branches clear Info.Cancel whenever canDocClose is set, so isDocSaved
				// affects only the debug message.
				if (canDocClose && isDocSaved)
				{
					Info.Cancel = false;
					Log.Debug(string.Format("Project::DocumentBeforeClose:-is weldaVo file:{0}, Length of document path:{1}", iwaddinFile.WDocument != null, pj.Path.Length), 0);
				}
				else if (canDocClose)
				{
					Info.Cancel = false;
				}
				// A declared document with unsaved edits is saved as a new version before it
				// closes. If the user cancels that save, the close is cancelled too.
				if (wdocument.Is_Declared && !pj.ReadOnly && !pj.Saved)
				{
					bool saved = false;
					bool saveCanceled = false;
					// Recording the name makes ProjectBeforeSave skip its own declared-record save
					// if this save raises that event for the same project.
					this._preSavedFileName = pj.FullName;
					this._wsCmdMgr.SaveToweldaVo(iwaddinFile, null, IWEnumSaveDisposition.iwSaveAsNewVersion, this._pjThisAddIn.Application.Visible, string.Empty, ref saved, ref saveCanceled);
					this._preSavedFileName = string.Empty;
					if (saveCanceled)
					{
						Info.Cancel = saveCanceled;
						Log.TraceExit("File " + fullName + " has been declared as a record, saving as new version was cancelled.", 0);
						return;
					}
					// After the save, the file is looked up again so tracking sees the updated
					// profile.
					iwaddinFile = this._wsCmdMgr.GetOrAddWAddinFile(pj, pj.FullName);
				}
				this.TrackProjectBeforeClose(iwaddinFile);
			}
			catch (Exception e)
			{
				WProdCloudLog.PublishException(ExceptionType.Critical, e, string.Format("BeforeClose : {0}", fullName));
				using (new EnableThemingInScope(true))
				{
					iwErrorBox.Show(string.Format(LocalizableResources.ERROR_DOCCLOSE, fullName), e, null, null, true);
				}
			}
			finally
			{
				// The lock is released in finally, so an exception in any step above still lets it
				// go.
				if (locked)
				{
					this._wsCmdMgr.LeaveOfficeEventHandling();
				}
			}
			// Returns inside the try above skip this block, so the timer start and add-in file
			// disposal run only after full handling or an exception; errors here are swallowed.
			try
			{
				if (iwaddinFile != null)
				{
					if (iwaddinFile.WDocument != null)
					{
						this._postCloseTimer.Start();
					}
					IDisposable disposable = iwaddinFile as IDisposable;
					if (disposable != null)
					{
						disposable.Dispose();
					}
				}
			}
			catch
			{
			}
			Log.TraceExit(0);
		}

		/// <summary>
		/// Builds a profile only when a document is known. It then copies the plug-in's Cancel into
		/// Info, overwriting any earlier value, so a plug-in can clear a cancel as well as set one.
		/// </summary>
		private static void Raise_PluginBeforeCloseEvent(Project pj, IWDocument wDoc, EventInfo Info)
		{
			WOfficeEventArgs woEvent = new WOfficeEventArgs
			{
				DocumentProfile = ((wDoc != null) ? WDocumentProfile.Parse(wDoc) : null),
				OfficeDocument = pj,
				ServerName = ((wDoc != null) ? wDoc.Server?.Display_name : null)
			};
			WPlugInHost thisHost = WPlugInHost.ThisHost;
			if (thisHost != null)
			{
				thisHost.OnAction(ProjectPlugInHost.SupportedActions.DocumentBeforeClose, woEvent);
			}
			Info.Cancel = woEvent.Cancel;
		}

		/// <summary>
		/// Decides whether a closing project needs handling. It returns true only for a
		/// non-read-only add-in file that has a profile or unsaved changes; wAddinFile returns the
		/// looked-up file, or null when the project was skipped or is a drive file.
		/// </summary>
		private bool ShouldHandleFileOnClose(Project pj, out IWAddinFile wAddinFile)
		{
			Log.TraceEnter(0);
			bool result = false;
			wAddinFile = null;
			try
			{
				if (pj == null || string.IsNullOrEmpty(pj.Path))
				{
					Log.TraceExit("Will not handle file: " + ((pj != null) ? pj.FullName : null), 0);
					return result;
				}
				if (string.IsNullOrEmpty(pj.Path) && this._wsCmdMgr.IsPassiveMode())
				{
					Log.TraceExit("Will not handle new project " + ((pj != null) ? pj.FullName : null) + " in passive mode.", 0);
					return result;
				}
				// A hidden or embedded project is still handled when the visibility cache says it
				// should be, for example one that was shown before.
				if (this.IsEmbeddedOrHidden(pj) && !this._officeFileVisibleCache.ShouldHandleFile(pj, this._pjThisAddIn.Application))
				{
					Log.TraceExit(0);
					return result;
				}
				if (UrlUtil.IsValidURL(pj.FullName, true))
				{
					Log.TraceExit("Will not handle url file " + pj.FullName, 0);
					return result;
				}
				// Removing the cached entry first makes GetOrAddWAddinFile rebuild the file from
				// the project's current state rather than from stale data.
				this._wsCmdMgr.RemoveCachedFile(pj.FullName);
				wAddinFile = this._wsCmdMgr.GetOrAddWAddinFile(pj, pj.FullName);
				if (wAddinFile.FileType == EnumFileType.Drive)
				{
					// Drive files are dropped from the cache and never handled on close.
					this._wsCmdMgr.RemoveCachedFile(wAddinFile);
					wAddinFile = null;
					Log.TraceExit("Will not handle drive file '" + pj.FullName + "'", 0);
					return result;
				}
			}
			catch (Exception e)
			{
				WProdCloudLog.PublishException(ExceptionType.Error, e, "ShouldHandleFileOnClose: mailMerge");
			}
			try
			{
				if (wAddinFile.FileType == EnumFileType.Unsupported)
				{
					Log.TraceExit(string.Format("Will not make special handling {0} due to its file type is {1}", pj.FullName, wAddinFile.FileType), 0);
					return result;
				}
				// Example: a non-read-only file with no profile returns true only while pj.Saved
				// is false, so a saved plain local project is not handled.
				result = (wAddinFile != null && !wAddinFile.ReadOnly && (wAddinFile.WDocument != null || !pj.Saved));
				// Saved projects refresh their link stream information even when the method then
				// returns false.
				if (pj.Saved && (wAddinFile == null || wAddinFile.FileType != EnumFileType.Drive))
				{
					this._wsCmdMgr.UpdateLinkStreamInfo(wAddinFile);
				}
			}
			catch (Exception e2)
			{
				WProdCloudLog.PublishException(ExceptionType.Critical, e2, string.Empty);
			}
			Log.TraceExit(string.Format("return : {0} for file: {1}", result, (pj != null) ? pj.FullName : null), 0);
			return result;
		}

		/// <summary>
		/// Runs at the end of a handled close. It caches the profile under the lowercase name so
		/// post-close processing can restore it, starts status-based close monitoring for online
		/// files, and fires OnOfficeFileClose with an empty name.
		/// </summary>
		private void TrackProjectBeforeClose(IWAddinFile addinFile)
		{
			if (addinFile == null || addinFile.Object == null)
			{
				return;
			}
			Project project = addinFile.Object as Project;
			if (project == null)
			{
				return;
			}
			Log.Debug("TrackProjectBeforeClose: " + project.FullName + " wDoc's id " + ((addinFile.WDocument != null) ? addinFile.WDocument.ID : null), 0);
			// Unsaved new projects, read-only projects and projects without a profile raise no
			// close event.
			if (string.IsNullOrEmpty(project.Path) || project.ReadOnly)
			{
				return;
			}
			if (addinFile.WDocument == null)
			{
				return;
			}
			this.AddWDocumentProfile2Cache(project, addinFile.WDocument);
			if (addinFile.FileType == EnumFileType.Online)
			{
				this.RequestCloseBasedOnDocStatus(addinFile);
			}
			OnOfficeFileCloseHandler onOfficeFileClose = this.OnOfficeFileClose;
			if (onOfficeFileClose == null)
			{
				return;
			}
			onOfficeFileClose(this, new OfficeDocumentCallbackEventArgs(project, string.Empty));
		}

		/// <summary>
		/// Project raises this for both new and opened projects; an empty Path means the project
		/// has never been saved, so that is what separates new from open.
		/// </summary>
		private void Application_NewProject(Project pj)
		{
			// The visibility cache records the project before the hidden check, so a later
			// ShouldHandleFile call can use what was recorded at creation.
			IWOfficeDocument iwofficeDocument = this._officeFileVisibleCache.OnFileNewOrOpen(pj, this._pjThisAddIn.Application);
			this.SetLastActiveFile(pj);
			if (this.IsEmbeddedOrHidden(pj) && !this._officeFileVisibleCache.ShouldHandleFile(iwofficeDocument))
			{
				return;
			}
			if (string.IsNullOrEmpty(pj.Path))
			{
				this.ProjectNew(pj);
			}
			else
			{
				this.ProjectOpen(pj);
			}
			this._updateUITimer.Start();
		}

		private void ProjectNew(Project pj)
		{
			Log.TraceEnter(string.Format("ProjectNew: {0}", (pj != null) ? pj.FullName : null), 0);
			if (this._wsCmdMgr == null || pj == null)
			{
				Log.TraceExit(0);
				return;
			}
			this.ShouldHandleFileEvent(pj);
			// The ProjectNew plug-in action carries no profile or server, because an unsaved
			// project has no stored document.
			this.Raise_PluginProjectNewEvent(pj);
			Log.TraceExit(0);
		}

		private void Raise_PluginProjectNewEvent(Project pj)
		{
			WPlugInHost thisHost = WPlugInHost.ThisHost;
			if (thisHost != null)
			{
				thisHost.OnAction(ProjectPlugInHost.SupportedActions.ProjectNew, new WOfficeEventArgs
				{
					DocumentProfile = null,
					OfficeDocument = pj,
					ServerName = null
				});
			}
			// This raiser releases the project's COM reference after notifying, so ProjectNew must
			// not touch pj once it returns.
			ComUtil.ComRelease(pj);
		}

		/// <summary>
		/// Handles a project opened from disk. Every exit that follows the name check raises the
		/// plug-in open event, releases pj and leaves the lock it took; an exception is shown to
		/// the user and then falls through to that same ending.
		/// </summary>
		private void ProjectOpen(Project pj)
		{
			if (this._wsCmdMgr == null || pj == null)
			{
				return;
			}
			try
			{
				// The result is thrown away; the call is there for the exception it raises on a
				// malformed path, which ends handling before any lookup.
				Path.IsPathRooted(pj.FullName);
			}
			catch (Exception)
			{
				Log.Info("Invalid file name:" + pj.FullName);
				return;
			}
			Log.TraceEnter(string.Format("ProjectOpen: {0}", pj.FullName), 0);
			string documentFullName = BaseOfficeAppPatcher.GetDocumentFullName(this._pjThisAddIn.Application, null, pj);
			bool locked = this._wsCmdMgr.EnterOfficeEventHandling() > 0;
			if (Log.IsDebugEnabled)
			{
				Log.Debug(string.Format("filename: {0}, application visible: {1}, file size: {2}", documentFullName, this._pjThisAddIn.Application.Visible, FileUtil.FileSize(documentFullName)), 0);
			}
			IWAddinFile iwaddinFile = null;
			bool activeFileClosed = false;
			try
			{
				if (!this.ShouldHandleFileEvent(pj))
				{
					Log.TraceExit("Will not handle opened file: " + documentFullName + ".", 0);
					Raise_PluginOpenEvent(pj, null);
					ComUtil.ComRelease(pj);
					if (locked)
					{
						this._wsCmdMgr.LeaveOfficeEventHandling();
					}
					return;
				}
				iwaddinFile = this._wsCmdMgr.GetOrAddWAddinFile(pj, documentFullName);
				// A null add-in file becomes a null type, matches no branch and takes the
				// unsupported path.
				EnumFileType? enumFileType = (iwaddinFile != null) ? new EnumFileType?(iwaddinFile.FileType) : null;
				if (enumFileType == EnumFileType.Online)
				{
					this.OnOnlineProjectOpen(iwaddinFile, out activeFileClosed);
				}
				else if (enumFileType == EnumFileType.Offline)
				{
					this.OnOfflineProjectOpen(iwaddinFile, out activeFileClosed);
				}
				else if (enumFileType == EnumFileType.Drive)
				{
					// Drive and offline files only go through conflict detection; online files
					// take the full HandleOpenedFile path.
					this._wsCmdMgr.DetectConflictWithDrive(iwaddinFile, pj.ReadOnly ? IWEnumAttemptFileOperation.IW_ATTEMPT_READONLY : IWEnumAttemptFileOperation.IW_ATTEMPT_EDIT, out activeFileClosed);
				}
				else
				{
					Log.TraceExit("Will not handle opened file: " + documentFullName + ".", 0);
					Raise_PluginOpenEvent(pj, (iwaddinFile != null) ? iwaddinFile.WDocument : null);
					ComUtil.ComRelease(pj);
					if (locked)
					{
						this._wsCmdMgr.LeaveOfficeEventHandling();
					}
					return;
				}
			}
			catch (Exception e)
			{
				WProdCloudLog.PublishException(ExceptionType.Critical, e, string.Format("ProjectOpen : {0}", documentFullName));
				using (new EnableThemingInScope(true))
				{
					iwErrorBox.Show(string.Format(LocalizableResources.ERROR_DOCOPEN, documentFullName), e, null, null, true);
				}
			}
			// When handling closed the project, plug-ins are not told it opened.
			if (!activeFileClosed)
			{
				Raise_PluginOpenEvent(pj, (iwaddinFile != null) ? iwaddinFile.WDocument : null);
				Log.TraceExit("file: " + documentFullName + " is opened.", 0);
			}
			else
			{
				Log.TraceExit(0);
			}
			ComUtil.ComRelease(pj);
			if (locked)
			{
				this._wsCmdMgr.LeaveOfficeEventHandling();
			}
		}

		private static void Raise_PluginOpenEvent(Project pj, IWDocument wDoc)
		{
			WPlugInHost thisHost = WPlugInHost.ThisHost;
			if (thisHost == null)
			{
				return;
			}
			thisHost.OnAction(ProjectPlugInHost.SupportedActions.DocumentOpen, new WOfficeEventArgs
			{
				DocumentProfile = ((wDoc != null) ? WDocumentProfile.Parse(wDoc) : null),
				OfficeDocument = pj,
				ServerName = ((wDoc != null) ? wDoc.Server?.Display_name : null)
			});
		}

		/// <summary>
		/// Before-print pipeline. Only local, existing, visible Online or Drive files reach
		/// OnOnlineProjectBeforePrint, and End_CleanupEvent releases pj on every path and leaves
		/// the lock only when it was taken.
		/// </summary>
		private void Application_ProjectBeforePrint(Project pj, EventInfo Info)
		{
			Log.TraceEnter(0);
			if (this._wsCmdMgr == null || this._wsCmdMgr.SkipPrintEvent || pj == null)
			{
				this.End_CleanupEvent(pj, false);
				Log.TraceExit("Application_PrjectBeforePrint: skipped", 0);
				return;
			}
			string fullName = pj.FullName;
			// FileExists returns 1 when the file is on disk; any other value counts as a non-local
			// project.
			if (string.IsNullOrEmpty(pj.Path) || FileUtil.FileExists(fullName) != 1)
			{
				Raise_PluginBeforePrintEvent(pj, null, Info);
				this.End_CleanupEvent(pj, false);
				Log.TraceExit(string.Format("Will not handle none local file {0}, cancel flag : {1}.", fullName, Info.Cancel), 0);
				return;
			}
			if (this.IsEmbeddedOrHidden(pj) && !this._officeFileVisibleCache.ShouldHandleFile(pj, this._pjThisAddIn.Application))
			{
				Raise_PluginBeforePrintEvent(pj, null, Info);
				this.End_CleanupEvent(pj, false);
				Log.TraceExit(0);
				return;
			}
			this.RemoveDocumentFromPostSave(pj);
			bool locked = false;
			try
			{
				this._wsCmdMgr.RemoveCachedFile(fullName);
				IWAddinFile orAddWAddinFile = this._wsCmdMgr.GetOrAddWAddinFile(pj, fullName);
				Raise_PluginBeforePrintEvent(pj, (orAddWAddinFile != null) ? orAddWAddinFile.WDocument : null, Info);
				if (Info.Cancel)
				{
					Log.TraceExit("Will not handle local file " + fullName + " due to canceled from plug-in.", 0);
					return;
				}
				if (orAddWAddinFile == null || (orAddWAddinFile.FileType != EnumFileType.Online && orAddWAddinFile.FileType != EnumFileType.Drive))
				{
					EnumFileType? fileType = (orAddWAddinFile != null) ? new EnumFileType?(orAddWAddinFile.FileType) : null;
					Log.TraceExit(string.Format("Will not support {0}, type: {1}.", fullName, fileType), 0);
					return;
				}
				// The lock is taken only after the cheap type checks; until then locked stays
				// false, so finally does not leave a lock it never entered.
				locked = (this._wsCmdMgr.EnterOfficeEventHandling() > 0);
				if (!this.ShouldHandleFileEvent(pj))
				{
					Log.TraceExit("Will not handle file " + fullName + ".", 0);
					return;
				}
				EnumFileType enumFileType = orAddWAddinFile.FileType;
				if (enumFileType == EnumFileType.Online || enumFileType == EnumFileType.Drive)
				{
					this.OnOnlineProjectBeforePrint(orAddWAddinFile, Info);
				}
			}
			catch (Exception e)
			{
				WProdCloudLog.PublishException(ExceptionType.Critical, e, string.Empty);
				using (new EnableThemingInScope(true))
				{
					iwErrorBox.Show(string.Format(LocalizableResources.ERROR_DOCPRINT, fullName), e, null, null, true);
				}
			}
			finally
			{
				this.End_CleanupEvent(pj, locked);
			}
			Log.TraceExit(string.Format("BeforePrint : name: {0}, cancel flag : {1}", fullName, Info.Cancel), 0);
		}

		private static void Raise_PluginBeforePrintEvent(Project pj, IWDocument wDoc, EventInfo Info)
		{
			WOfficeEventArgs woEvent = new WOfficeEventArgs
			{
				DocumentProfile = ((wDoc != null) ? WDocumentProfile.Parse(wDoc) : null),
				OfficeDocument = pj,
				ServerName = ((wDoc != null) ? wDoc.Server?.Display_name : null)
			};
			Info.Cancel = woEvent.Cancel;
		}

		/// <summary>
		/// The event has no project argument, so the active document is taken as the one just
		/// saved.
		/// </summary>
		private void Application_ProjectAfterSave()
		{
			if (this._wsCmdMgr == null)
			{
				return;
			}
			Log.TraceEnter(0);
			Project project = null;
			string fullName = string.Empty;
			project = (BaseOfficeAppPatcher.GetActiveDocument(this._pjThisAddIn.Application) as Project);
			if (project == null)
			{
				Log.TraceExit("no active file.", 0);
				return;
			}
			if (this.IsEmbeddedOrHidden(project) && !this._officeFileVisibleCache.ShouldHandleFile(project, this._pjThisAddIn.Application))
			{
				Log.TraceExit(0);
				return;
			}
			// The post-save list is processed first, and then this project's own entry is removed.
			this.UpdatePostSaveFile(project);
			this.RemoveDocumentFromPostSave(project);
			bool locked = this._wsCmdMgr.EnterOfficeEventHandling() > 0;
			fullName = BaseOfficeAppPatcher.GetDocumentFullName(this._pjThisAddIn.Application, null, project);
			// A project without a Path has no stored document, so the lookup is skipped.
			IWDocument wdocument = (project != null && string.IsNullOrEmpty(project.Path)) ? null : this._wsCmdMgr.GetWDocumentByPath(fullName);
			WPlugInHost thisHost = WPlugInHost.ThisHost;
			if (thisHost != null)
			{
				thisHost.OnAction(ProjectPlugInHost.SupportedActions.ProjectAfterSave, new WOfficeEventArgs
				{
					DocumentProfile = ((wdocument != null) ? WDocumentProfile.Parse(wdocument) : null),
					OfficeDocument = project,
					ServerName = ((wdocument != null) ? wdocument.Server?.Display_name : null)
				});
			}
			if (locked)
			{
				this._wsCmdMgr.LeaveOfficeEventHandling();
			}
			Log.TraceExit("ProjectAfterSave name: " + fullName, 0);
		}

		/// <summary>
		/// Before-save pipeline. It checks the missing required fields on Save As, lets plug-ins
		/// cancel, saves declared records as a new version, queues online files for post-save
		/// processing, and tracks renames through _strOldFilename.
		/// </summary>
		private void Application_ProjectBeforeSave(Project pj, bool SaveAsUi, EventInfo Info)
		{
			if (this._wsCmdMgr == null)
			{
				return;
			}
			if (pj == null)
			{
				// Null projects are counted here; any real save resets the count, so only a run of
				// null-project events can reach the threshold used in ProjectBeforeClose.
				this._requestPjCloseOnExit++;
				return;
			}
			this._requestPjCloseOnExit = 0;
			Log.TraceEnter(string.Format("{0}, SaveAsUI: {1}, cancel: {2}", (pj != null) ? pj.FullName : null, SaveAsUi, Info.Cancel), 0);
			string fullName = pj.FullName;
			if (string.IsNullOrEmpty(pj.Path) || FileUtil.FileExists(fullName) != 1 || string.IsNullOrEmpty(fullName))
			{
				Raise_PluginBeforeSaveEvent(pj, SaveAsUi, null, Info);
				this.End_CleanupEvent(pj, false);
				Log.TraceExit(fullName + " does not exist locally, will not be handle in this event.", 0);
				return;
			}
			if (this.IsEmbeddedOrHidden(pj) && !this._officeFileVisibleCache.ShouldHandleFile(pj, this._pjThisAddIn.Application))
			{
				Raise_PluginBeforeSaveEvent(pj, SaveAsUi, null, Info);
				this.End_CleanupEvent(pj, false);
				Log.TraceExit(0);
				return;
			}
			this._wsCmdMgr.RemoveCachedFile(fullName);
			IWAddinFile orAddWAddinFile = this._wsCmdMgr.GetOrAddWAddinFile(pj, fullName);
			IWDocument wDoc = (orAddWAddinFile != null) ? orAddWAddinFile.WDocument : null;
			if (wDoc != null && SaveAsUi)
			{
				// Required fields are checked only when Project is about to show its Save As
				// dialog, and missing fields cancel the save.
				Info.Cancel = this._wsCmdMgr.MissingCoreRequiredFields(wDoc, true, false);
			}
			if (!Info.Cancel)
			{
				Raise_PluginBeforeSaveEvent(pj, SaveAsUi, wDoc, Info);
			}
			if (Info.Cancel || orAddWAddinFile == null || orAddWAddinFile.FileType == EnumFileType.Unsupported || orAddWAddinFile.FileType == EnumFileType.Drive)
			{
				this.End_CleanupEvent(pj, false);
				Log.TraceExit("Will not handle save " + fullName + " due to canceled by plug-in.", 0);
				return;
			}
			bool locked = this._wsCmdMgr.EnterOfficeEventHandling() > 0;
			if (!this.ShouldHandleFileEvent(pj))
			{
				this.End_CleanupEvent(pj, locked);
				Log.TraceExit("Should not handle weldaVo Save for '" + fullName + "'.", 0);
				return;
			}
			// _preSavedFileName equals pj.FullName while the close handler is saving this same
			// project, and then this step is skipped so the save doesn't run twice.
			if (orAddWAddinFile.WDocument != null && orAddWAddinFile.WDocument.Is_Declared && !pj.ReadOnly && this._preSavedFileName != pj.FullName)
			{
				bool saved = false;
				bool saveCanceled = false;
				this._preSavedFileName = pj.FullName;
				this._wsCmdMgr.SaveToweldaVo(orAddWAddinFile, null, IWEnumSaveDisposition.iwSaveAsNewVersion, this._pjThisAddIn.Application.Visible, string.Empty, ref saved, ref saveCanceled);
				this._preSavedFileName = string.Empty;
				if (saveCanceled)
				{
					Info.Cancel = saveCanceled;
					this.End_CleanupEvent(pj, locked);
					Log.TraceExit("File " + fullName + " has been declared as a record, saving as new version was cancelled.", 0);
					return;
				}
			}
			if (orAddWAddinFile.FileType == EnumFileType.Online)
			{
				this.OnOnlineProjectBeforeSave(pj, wDoc);
			}
			bool keepPj = false;
			// Two save events with different names in a row count as a rename. Example: a save of
			// A.mpp records A, then a save of B.mpp queues B for the UI timer and clears the
			// record; the next save records its own name again.
			if (!string.IsNullOrEmpty(this._strOldFilename) && !this._strOldFilename.Equals(pj.FullName, StringComparison.OrdinalIgnoreCase))
			{
				this._newpj = pj;
				keepPj = true;
				this._updateUITimer.Start();
				this._strOldFilename = null;
			}
			else
			{
				this._strOldFilename = pj.FullName;
			}
			// A project queued for the timer is released there, after its task pane is updated.
			this.End_CleanupEvent(keepPj ? null : pj, locked);
			Log.TraceExit(string.Format("{0}, cancel flag : {1}", fullName, Info.Cancel), 0);
		}

		private static void Raise_PluginBeforeSaveEvent(Project pj, bool SaveAsUi, IWDocument wDoc, EventInfo Info)
		{
			WOfficeBeforeSaveEventArgs woEvent = new WOfficeBeforeSaveEventArgs
			{
				DocumentProfile = ((wDoc != null) ? WDocumentProfile.Parse(wDoc) : null),
				OfficeDocument = pj,
				ServerName = ((wDoc != null) ? wDoc.Server?.Display_name : null),
				SaveAsUI = (SaveAsUi ? 1 : 0)
			};
			// Like the other plug-in raisers, this one checks ThisHost for null.
			WPlugInHost thisHost = WPlugInHost.ThisHost;
			if (thisHost != null)
			{
				thisHost.OnAction(ProjectPlugInHost.SupportedActions.IMWProcDocumentBeforeSave, woEvent);
			}
			Info.Cancel = woEvent.Cancel;
		}

		/// <summary>
		/// Shared exit for the print and save handlers: it releases the project's COM reference and
		/// leaves the Office event lock only when this handler took it; a null project (queued for
		/// the timer) is passed on to ComRelease unchanged.
		/// </summary>
		private void End_CleanupEvent(Project pj, bool locked)
		{
			ComUtil.ComRelease(pj);
			if (locked)
			{
				this._wsCmdMgr.LeaveOfficeEventHandling();
			}
		}

		/// <summary>
		/// Queues a writable project for post-save processing under its lowercase name, and caches
		/// its profile under the same key.
		/// </summary>
		private void AddDocumentToPostSave(Project pj, IWDocument wDoc)
		{
			if (pj == null || pj.ReadOnly)
			{
				return;
			}
			// Lowercasing makes the ArrayList and the Hashtable, both case-sensitive, agree on one
			// key however Project spells the path.
			string fileName = pj.FullName.ToLowerInvariant();
			if (!this._aPostSaveDocument.Contains(fileName))
			{
				this._aPostSaveDocument.Add(fileName);
			}
			this.AddWDocumentProfile2Cache(pj, wDoc);
		}

		private void RemoveDocumentFromPostSave(Project pj)
		{
			// A null project or name gives a null key, and nothing is removed for it.
			string fileName = (pj != null) ? pj.FullName?.ToLowerInvariant() : null;
			if (this._aPostSaveDocument.Count > 0 && this._aPostSaveDocument.Contains(fileName))
			{
				this._aPostSaveDocument.Remove(fileName);
			}
		}

		private void AddWDocumentProfile2Cache(Project pj, IWDocument wDoc)
		{
			string fileName = (pj != null) ? pj.FullName?.ToLowerInvariant() : null;
			// The first profile cached for a name is kept; later profiles for that name are
			// ignored until DoubleCheckweldaVoProfile removes the entry.
			if (wDoc != null && !string.IsNullOrEmpty(fileName) && !this._aWDocumentProfileCache.Contains(fileName))
			{
				this._aWDocumentProfileCache.Add(fileName, wDoc);
			}
		}

		private void PostCloseTimer_Tick(object sender, EventArgs e)
		{
			// Stopping first makes the timer one-shot, and it restarts only while entries remain,
			// so it polls until the post-save list is empty.
			this._postCloseTimer.Stop();
			this.UpdatePostSaveFile(null);
			if (this._aPostSaveDocument.Count > 0)
			{
				this._postCloseTimer.Start();
			}
		}

		/// <summary>
		/// Records the project last activated, or clears it with null. Exceptions from the COM
		/// FullName read are swallowed so that window events are not interrupted.
		/// </summary>
		private void SetLastActiveFile(Project pj)
		{
			try
			{
				this._wsCmdMgr.LastActiveFile = pj;
				this._wsCmdMgr.LastActiveFileName = ((pj != null) ? pj.FullName : null);
			}
			catch
			{
			}
		}

		private void OnOnlineProjectBeforeSave(Project pj, IWDocument wDoc)
		{
			this.AddDocumentToPostSave(pj, wDoc);
		}

		/// <summary>
		/// Runs the manager's open handling for an online project. When the manager closed it and
		/// reopened it under a different resolved name, the old copy is closed, reported through
		/// OnOfficeFileClose and deleted from Recent.
		/// </summary>
		private void OnOnlineProjectOpen(IWAddinFile wAddinFile, out bool activeFileClosed)
		{
			activeFileClosed = false;
			Project project = ((wAddinFile != null) ? wAddinFile.Object : null) as Project;
			if (project == null)
			{
				return;
			}
			string fullName = project.FullName;
			IWCommandExecuteStatus executeStatus = IWCommandExecuteStatus.None;
			IWAddinFile iwaddinFile;
			IWAddinDetectConflictWithDrive detectConflict;
			Project newProject;
			// Read-only projects are opened with the read-only attempt, so the manager will not
			// try to take them for editing.
			this._wsCmdMgr.HandleOpenedFile(wAddinFile, ref executeStatus, project.ReadOnly ? IWEnumAttemptFileOperation.IW_ATTEMPT_READONLY : IWEnumAttemptFileOperation.IW_ATTEMPT_EDIT, out iwaddinFile, out detectConflict, out activeFileClosed);
			if (executeStatus == IWCommandExecuteStatus.FileClosed && (newProject = (((iwaddinFile != null) ? iwaddinFile.Object : null) as Project)) != null)
			{
				string documentFullName = BaseOfficeAppPatcher.GetDocumentFullName(this._pjThisAddIn.Application, null, newProject);
				// The comparison ignores case, so a name that differs only in letter case counts
				// as the same file and nothing is closed.
				if (string.Compare(fullName, documentFullName, true) != 0)
				{
					this._wsCmdMgr.RemoveCachedFile(wAddinFile);
					IWCommandExecuteStatus closeStatus = IWCommandExecuteStatus.None;
					bool cancel = false;
					if (this._wsCmdMgr.HandleFileClose(project, fullName, documentFullName, ref cancel, ref closeStatus, false, false) && closeStatus != IWCommandExecuteStatus.Cancelled)
					{
						OnOfficeFileCloseHandler onOfficeFileClose = this.OnOfficeFileClose;
						if (onOfficeFileClose != null)
						{
							onOfficeFileClose(this, new OfficeDocumentCallbackEventArgs(project, fullName));
						}
						this._wsCmdMgr.OfficeApplication.CloseFile(fullName);
						this._wsCmdMgr.DeleteMisplacedFileInRecent(fullName, documentFullName);
					}
				}
			}
			// The open event is raised for the file the manager returned, which may be the
			// replacement project.
			this.RaiseOfficeFileOpenEvent(iwaddinFile);
		}

		private void OnOfflineProjectOpen(IWAddinFile addinFile, out bool activeFileClosed)
		{
			// Offline files only get conflict detection, using the add-in file's own read-only
			// flag rather than the project's.
			this._wsCmdMgr.DetectConflictWithDrive(addinFile, addinFile.ReadOnly ? IWEnumAttemptFileOperation.IW_ATTEMPT_READONLY : IWEnumAttemptFileOperation.IW_ATTEMPT_EDIT, out activeFileClosed);
		}

		private void OnOnlineProjectBeforePrint(IWAddinFile wAddinFile, EventInfo Info)
		{
			// The print is cancelled when the count comes back zero.
			if (BaseOfficeAppPatcher.GetDocumentCount(this._pjThisAddIn.Application, false, true) == 0)
			{
				Info.Cancel = true;
				return;
			}
			// The audit option defaults to enabled, so when it is not set the extensibility
			// callback runs.
			if (!this._wsCmdMgr.IsOptionEnabled("audit", "EnableAuditProjectPrint", true))
			{
				return;
			}
			IWEnumCallbackStatusType callbackStatus;
			this._wsCmdMgr.GetAddinCommandExtensibility().Fire_DocumentBeforePrint(wAddinFile.Object, this._wsCmdMgr.WOptions, this._wsCmdMgr.ContextItems, out callbackStatus);
			if (callbackStatus == IWEnumCallbackStatusType.Cancel)
			{
				Info.Cancel = true;
				return;
			}
			// Only Continue leads to FilePrintOut; any status other than Cancel and Continue lets
			// Project print with no further action.
			if (callbackStatus == IWEnumCallbackStatusType.Continue)
			{
				this._wsCmdMgr.FilePrintOut(wAddinFile, 0);
			}
		}

		/// <summary>
		/// Shared filter for open, new, print and save. It rejects an unsaved new project with no
		/// changes, a URL project that is not a web document, a hidden application, a
		/// container-hosted instance, and an embedded or hidden project the visibility cache
		/// rejects; exceptions give false.
		/// </summary>
		private bool ShouldHandleFileEvent(Project pj)
		{
			Log.TraceEnter(0);
			bool result = false;
			try
			{
				if (pj == null || (string.IsNullOrEmpty(pj.Path) && pj.Saved) || (UrlUtil.IsValidURL(pj.FullName, true) && OfficeFileInspector.GetFileType(this._pjThisAddIn.Application, pj, pj.FullName) != EnumFileType.WebDocument) || !BaseOfficeAppPatcher.IsApplicationVisible(this._pjThisAddIn.Application) || this._wsCmdMgr.OfficeApplication.IsOperatingInsideOtherContainer() || (this.IsEmbeddedOrHidden(pj) && !this._officeFileVisibleCache.ShouldHandleFile(pj, this._pjThisAddIn.Application)))
				{
					Log.TraceExit("return : false, for file: " + ((pj != null) ? pj.FullName : null), 0);
					return false;
				}
				result = true;
			}
			catch (Exception e)
			{
				WProdCloudLog.PublishException(ExceptionType.Critical, e, string.Empty);
			}
			Log.TraceExit(string.Format("return : {0}, for file: {1}", result, (pj != null) ? BaseOfficeAppPatcher.GetDocumentFullName(this._pjThisAddIn.Application, null, pj) : ""), 0);
			return result;
		}

		/// <summary>
		/// Walks the post-save list. Each entry whose project is no longer open is handed to
		/// HandleFileClose, and entries are dropped once handled, failed, missing on disk or
		/// without a profile; pj is null when the post-close timer calls it.
		/// </summary>
		private void UpdatePostSaveFile(Project pj)
		{
			Log.TraceEnter(0);
			int count = this._aPostSaveDocument.Count;
			int index = 0;
			while (index < count)
			{
				string fileName = this._aPostSaveDocument[index] as string;
				// A false result ends the whole pass, so later entries wait for the next timer
				// tick or save.
				if (!this.DoubleCheckweldaVoProfile(fileName))
				{
					Log.TraceExit("No need to update project's profile post save.", 0);
					return;
				}
				bool keep = true;
				if (BaseOfficeAppPatcher.GetOfficeObjectByFileName(this._pjThisAddIn.Application, fileName) == null)
				{
					Log.Debug(string.Format("Update UpdatePostSaveFile : {0}", fileName), 0);
					IWCommandExecuteStatus executeStatus = IWCommandExecuteStatus.None;
					bool cancel = false;
					// HandleFileClose succeeds without being cancelled: subscribers are told the
					// file was updated, and the entry is removed.
					if (this._wsCmdMgr.HandleFileClose(pj, fileName, ref cancel, ref executeStatus, false, false) && executeStatus != IWCommandExecuteStatus.Cancelled)
					{
						OnOfficeFileUpdatedHandler onOfficeFileUpdated = this.OnOfficeFileUpdated;
						if (onOfficeFileUpdated != null)
						{
							onOfficeFileUpdated(this, new OfficeDocumentCallbackEventArgs(pj, fileName));
						}
						keep = false;
					}
					if (keep && executeStatus == IWCommandExecuteStatus.Failed)
					{
						keep = false;
					}
				}
				if (FileUtil.FileExists(fileName) != 1 || this._wsCmdMgr.GetWDocumentByPath(fileName) == null)
				{
					keep = false;
				}
				// Removal moves later items down by one, so index is decremented before the shared
				// increment. Example: with three entries, removing index 0 leaves count 2 and
				// index 0, which is now the old second entry.
				if (!keep)
				{
					this._aPostSaveDocument.Remove(fileName);
					count--;
					index--;
				}
				index++;
			}
			Log.TraceExit(0);
		}

		/// <summary>
		/// Gates post-save processing for one name. It returns false when the name is empty or has
		/// no cached profile. While the project is closed or saved, it writes the cached profile
		/// back to a file that has lost its own and clears the cache entry; an open project with
		/// unsaved changes returns true and keeps its entry.
		/// </summary>
		private bool DoubleCheckweldaVoProfile(string fileFullName)
		{
			if (string.IsNullOrEmpty(fileFullName))
			{
				return false;
			}
			if (!this._aWDocumentProfileCache.Contains(fileFullName))
			{
				return false;
			}
			Project project = BaseOfficeAppPatcher.GetOfficeObjectByFileName(this._pjThisAddIn.Application, fileFullName) as Project;
			if (project == null || project.Saved)
			{
				IWAddinFile orAddWAddinFile = this._wsCmdMgr.GetOrAddWAddinFile(null, fileFullName, false);
				if (orAddWAddinFile == null)
				{
					return false;
				}
				IWDocument iwdocument = orAddWAddinFile.WDocument;
				if (iwdocument == null)
				{
					iwdocument = (this._aWDocumentProfileCache[fileFullName] as IWDocument);
					if (iwdocument != null)
					{
						orAddWAddinFile.WriteDocumentProfile(iwdocument);
					}
				}
				this._aWDocumentProfileCache.Remove(fileFullName);
				IWAddinFileCache iwaddinFileCache = orAddWAddinFile as IWAddinFileCache;
				if (iwaddinFileCache != null)
				{
					iwaddinFileCache.DisposeCachedOfficeDocument();
				}
			}
			return true;
		}

		/// <summary>
		/// One-shot tick: each Start call before it fires merges into a single RibbonNoBackstage
		/// refresh.
		/// </summary>
		private void UpdateUITimer_Tick(object sender, EventArgs e)
		{
			this._updateUITimer.Stop();
			if (this._pjThisAddIn.Application.Visible)
			{
				OnUpdateUIHandler onUpdateUI = this.OnUpdateUI;
				if (onUpdateUI != null)
				{
					onUpdateUI(this, new OfficeUIEventArgs(EnumUIUpdateType.RibbonNoBackstage));
				}
			}
			// The project queued by ProjectBeforeSave was not released there, so its task pane is
			// updated now and this is where its COM reference is released.
			if (this._newpj != null)
			{
				pRibbon projectRibbon = this._pjThisAddIn.Ribbon;
				if (projectRibbon != null)
				{
					projectRibbon.UpdateCustomTaskPane(this._newpj);
				}
				ComUtil.ComRelease(this._newpj);
				this._newpj = null;
			}
		}

		/// <summary>
		/// Sets CanDocClose and IsDocSaved, and both return paths give true. A new project that is
		/// already saved may close at once; in any other case a project with a Path and a known
		/// stored document goes through HandleFileClose, which can set Cancel.
		/// </summary>
		protected virtual bool ActiveModeFileCloseHelper(ref bool CanDocClose, ref bool IsDocSaved, ref Project pj, ref bool Cancel)
		{
			Log.TraceEnter(0);
			string fullName = pj.FullName;
			IsDocSaved = false;
			CanDocClose = false;
			bool isNew = BaseOfficeAppPatcher.IsDocumentNew(fullName);
			if (isNew && pj.Saved)
			{
				CanDocClose = true;
				IsDocSaved = true;
				Log.TraceExit(string.Format("Word::ActiveModeFileCloseHelper: document '{0}' is new and Doc.Saved to true", fullName), 0);
				return true;
			}
			if (isNew)
			{
				Log.Debug(string.Format("Word::ActiveModeFileCloseHelper: - Save the new document '{0}' to weldaVo", fullName), 0);
			}
			else
			{
				Log.Debug(string.Format("Word::ActiveModeFileCloseHelper - Document {0} is not new - Save it if the document is dirty", fullName), 0);
			}
			// Only projects with a Path are looked up; a project never saved has no stored
			// document to close.
			if (((pj.Path != "") ? this._wsCmdMgr.GetWDocumentByPath(fullName) : null) != null)
			{
				IWCommandExecuteStatus executeStatus = IWCommandExecuteStatus.None;
				this._wsCmdMgr.HandleFileClose(pj, fullName, ref Cancel, ref executeStatus, false, false);
			}
			return true;
		}

		private bool IsEmbeddedOrHidden(Project pj)
		{
			if (pj == null)
			{
				return false;
			}
			using (IWOfficeDocument iwofficeDocument = WOfficeDocumentFactory.CreateOfficeDocument(pj, this._pjThisAddIn.Application))
			{
				// A hidden project counts only while the backstage view is not showing, so
				// projects that appear hidden behind it are still handled.
				if (iwofficeDocument != null && (iwofficeDocument.IsOperatingInsideOtherContainer() || (!iwofficeDocument.IsVisible && !this._wsCmdMgr.BackStageVisible)))
				{
					Log.Debug("Skip hidden file or embeded file " + pj.FullName, 0);
					return true;
				}
			}
			return false;
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Gives access to the Project application and the ribbon for every handler in this class.
		/// </summary>
		private readonly PjThisAddIn _pjThisAddIn;

		/// <summary>
		/// Lowercase full names of online projects saved and waiting for post-save or post-close
		/// processing; kept without duplicates.
		/// </summary>
		private readonly ArrayList _aPostSaveDocument;

		/// <summary>
		/// Maps a lowercase full name to the IWDocument profile to write back when a closed or
		/// saved file has lost its own.
		/// </summary>
		private readonly Hashtable _aWDocumentProfileCache;

		private const int POST_CLOSE_TIMER = 500;

		private System.Windows.Forms.Timer _postCloseTimer;

		private System.Windows.Forms.Timer _updateUITimer;

		private const int UPDATE_UI_TIMER = 200;

		/// <summary>
		/// Holds a project's name while a declared-record save as new version runs, and is empty
		/// otherwise.
		/// </summary>
		private string _preSavedFileName;

		private readonly OfficeFileVisibleCache _officeFileVisibleCache;

		/// <summary>
		/// Count of back-to-back ProjectBeforeSave calls with no project; ProjectBeforeClose
		/// ignores a helper cancel once it reaches 2.
		/// </summary>
		private int _requestPjCloseOnExit;

		/// <summary>
		/// Project whose task pane the UI timer must update and whose COM reference it must
		/// release.
		/// </summary>
		private Project _newpj;

		/// <summary>
		/// Name from the last save event, used to detect that the next save is under a different
		/// name.
		/// </summary>
		private string _strOldFilename;

		private bool disposedValue;

		internal event OnOfficeFileOpenHandler OnOfficeFileOpened;

		internal event OnOfficeFileCloseHandler OnOfficeFileClose;

		internal event OnOfficeFileUpdatedHandler OnOfficeFileUpdated;

		internal event OnUpdateUIHandler OnUpdateUI;
	}
}
