#region imports

using Com.weldaVo.IWAddinInterfaces;
using Com.weldaVo.iwAddinObjects;
using Com.weldaVo.iwCommandUtilities;
using Com.weldaVo.WorkOfficeAddIn.Patcher;
using weldaVo.Common.Properties;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using weldaVo.Work.Integration.Objects;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

#endregion

namespace Com.weldaVo.WorkOfficeAddIn
{
	/// <summary>
	/// Handle commands/events from weldaVo Word and menu UI
	/// </summary>
	public partial class CommandsManager : StandardOleMarshalObject, IDisposable, IWAddinCommon, IWTaskPanelActionHandler
	{
		#region unlock doc. [Unhandled COM exception,TL15929]

		/// <summary>
		/// Unlock given document for BackStage.[Unhandled COM exception,TL15929]
		/// </summary>
		/// <param name="addinFile"></param>
		/// <returns></returns>
		public bool UnlockDocument(IWAddinFile addinFile)
		{
			try
			{
				return this._fileReleaseManager.UnlockFile(addinFile);
			}
			catch (COMException coma)
			{
				// This one COM error code is dropped with no log or dialog; every other COM error
				// is logged and shown. All failures fall through to return false.
				if (coma.ErrorCode != -2146827284)
				{
					WProdCloudLog.PublishException(ExceptionType.Warning, coma);

					// Theming is switched on only while the error box is shown.
					using (EnableThemingInScope useTheming = new EnableThemingInScope(true))
					{
						iwErrorBox.Show(string.Format(LocalizableResources.ERROR_OFFICEACTION, "OnCloseDocument"), coma);
					}
				}
			}
			catch (Exception e)
			{
				WProdCloudLog.PublishException(ExceptionType.Warning, e);

				using (EnableThemingInScope useTheming = new EnableThemingInScope(true))
				{
					iwErrorBox.Show(string.Format(LocalizableResources.ERROR_OFFICEACTION, "OnCloseDocument"), e);
				}
			}
			return false;
		}
		#endregion

		#region virtual file
		/// <summary>
		/// handling if a virtual file
		/// </summary>
		/// <param name="wFile"></param>
		/// <param name="Cancel"></param>
		/// <param name="ExecStatus"></param>
		/// <returns></returns>
		private bool HandleOnlineVirtualFile(IWAddinFile wFile, ref bool Cancel, ref IWCommandExecuteStatus ExecStatus)
		{
			// Portable documents and files without a profile are not uploaded here;
			// HandlePortableOriginalFile covers portable ones.
			if (wFile == null)
				return false;

			IWDocument iwDocument = wFile.WDocument;
			if (iwDocument == null)
				return false;

			if (WPortableManager.IsPortableDocument(iwDocument))
				return false;

			Log.TraceEnter();

			// The save command is reset before use, so state left from an earlier save or close
			// does not leak into this upload.
			IWAddinBaseInterface3 command2 = (IWAddinBaseInterface3)GetCommandByID("weldaVo.WorkSiteSave");
			SetBaseInterface(ref command2, true, false);

			ResetCloseFileProperties(ref command2);
			ResetSaveFileProperties(ref command2);
			IWAddinSaveDocument save2Server = command2 as IWAddinSaveDocument;

			// The cast result is checked after SetBaseInterface and the resets have already run on
			// command2.
			if (save2Server == null)
				throw new InvalidOperationException();

			// The context item marks this save as a virtual document upload; it is removed again
			// afterwards so later saves through the same command do not see it.
			save2Server.ContextItems.Add("weldaVo.Save.VirtualDocument", iwDocument);
			this.SavenUploadVirtualDocument(save2Server, wFile, wFile, null, ref Cancel);
			save2Server.ContextItems.RemoveByName(
				"weldaVo.Save.VirtualDocument");

			ExecStatus = save2Server.CommandExecuteStatus;
			if (ExecStatus == IWCommandExecuteStatus.Cancelled)
			{
				Cancel = true;
				Log.TraceExit("return false, Cancel = true");
				return false;
			}
			else if (ExecStatus == IWCommandExecuteStatus.Completed)
			{
				// True only when the upload finished normally and the file is no longer held by
				// Office, by the disk, or by an Office object. Otherwise the caller gets false and
				// Cancel is unchanged.
				if (wFile.Object == null && FileUtil.IsInUse(wFile.FullName) == false && Patcher.BaseOfficeAppPatcher.GetOfficeObjectByFileName(this.Application, wFile.FullName) == null)//1/12/2019 TL18885
				{
					Log.TraceExit("return true");
					return true;
				}
			}
			Log.TraceExit("return false");
			return false;
		}
		/// <summary>
		/// Call CommandManager to handle save a online virtual document to WorkSite.
		/// </summary>
		/// <param name="save2Server"></param>
		/// <param name="preSaveFile"></param>
		/// <param name="currentFile"></param>
		/// <param name="exportAsFixedFormatParameters"></param>
		/// <param name="cancel"></param>
		private void SavenUploadVirtualDocument(IWAddinSaveDocument save2Server, IWAddinFile preSaveFile, IWAddinFile currentFile, IExportAsFixedFormatParams exportAsFixedFormatParameters, ref bool cancel)//1/12/2019 TL18885
		{
			this._fileSaveManager.SavenUploadVirtualDocument(save2Server, preSaveFile, currentFile, exportAsFixedFormatParameters, ref cancel);
		}
		#endregion

		#region portable
		/// <summary>
		/// Handle the original file if it is a portable document.
		/// </summary>
		/// <param name="wFile"></param>
		/// <param name="Cancel"></param>
		/// <param name="ExecStatus"></param>
		private void HandlePortableOriginalFile(IWAddinFile wFile, ref bool Cancel, ref IWCommandExecuteStatus ExecStatus)
		{
			if (wFile == null)
				return;

			IWDocument iwDocument = wFile.WDocument;
			if (iwDocument == null)
				return;

			if (!WPortableManager.IsPortableDocument(iwDocument))
				return;

			// Only a portable document that has additional properties can name an original
			// document.
			if (iwDocument.AdditionalProperties == null || iwDocument.AdditionalProperties.Count == 0)
				return;

			IWAdditionalProperty document_AddProp = iwDocument.AdditionalProperties.ItemByName("OriginalDocumentID");
			if (document_AddProp != null)
			{
				// get profile information of the original document
				IWDocument originalDocument = WDocumentManager.GetWDocumentFromID(document_AddProp.Value, this.WOptions);
				if (originalDocument != null)
				{
					// Nothing is released when the original is neither checked out nor changed
					// locally.
					if (!originalDocument.IsCheckedOut &&
						!WDocumentManager.IsWorkSiteFileModified(originalDocument.FilePath, this.WOptions))
						return;

					IWAddinFile originalFile = new WAddinFile
					{
						WDocument = originalDocument,
						FullName = originalDocument.FilePath
					};
					// release the original file
					this._fileReleaseManager.ReleaseExistingFile(
						originalFile, originalDocument.FilePath, ref Cancel, ref ExecStatus, false);//1/12/2019 TL18885
				}
			}
		}
		#endregion

		#region get Dirty files

		/// <summary>
		/// handle pending unclosed file: close them or mark as dirty after some time if not able to close
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnHandlingPendingFiles(object sender, EventArgs e)//1/12/2019 TL18885
		{
			OnHandlingPendingFiles(false);
		}
		/// <summary>
		/// handle pending unclosed file: close them or mark as dirty after some time if not able to close
		/// </summary>
		/// <param name="shutdown"></param>
		private void OnHandlingPendingFiles(bool shutdown)//1/12/2019 TL18885
		{
			// Serialises the timer tick and the shutdown call, so the two pending dictionaries are
			// never walked by both at once.
			lock (_thisLock)
			{
				Log.TraceEnter();
				// The timer stays stopped while files are handled; only the non-shutdown branch at
				// the end restarts it, and only while files are still pending.
				_monitorFileCloseTimer.Stop();
				int retry = 0;
				bool ignoreLockedFile = false;
				bool isServerReachable = true;//when assume server not reachable then mark the files as dirty
				try
				{
					this.HandleTobeClosedFiles(shutdown, ref ignoreLockedFile, ref isServerReachable, ref retry);
				}
				catch (Exception e)
				{
					WProdCloudLog.PublishException(ExceptionType.Warning, e, "OnHandlingPendingFiles");
				}

				Log.TraceExit(string.Format("OnHandlingPendingFiles: for shutdown: {0}", shutdown));
			}
		}
		private void HandleTobeClosedFiles(bool shutdown, ref bool ignoreLockedFile, ref bool isServerReachable, ref int retry)//1/12/2019 TL18885
		{
			// Nothing to do when either pending dictionary is missing, or when both are empty; a
			// null delete dictionary stops the close pass as well.
			if (_aFilesNeed2Close == null || _aFilesNeed2Del == null || (_aFilesNeed2Close.Count == 0 && _aFilesNeed2Del.Count == 0))
				return;

			IWOfficeDocument officeObject = null;
			Log.TraceEnter(String.Format("FilesNeed2Close's count = {0}.", _aFilesNeed2Close.Count));
			// close those pending files
			var visitedKeys = new HashSet<object>();
			var enumerator = _aFilesNeed2Close.GetEnumerator();
			while (enumerator.MoveNext())
			{
				var item = enumerator.Current;
				// Entries already handled in this pass are skipped when the walk restarts.
				if (!visitedKeys.Add(item.Key))
					continue;
				IWAddinFile addinFile = item.Value;
				if (addinFile == null)
				{
					Log.Debug("aFilesNeed2Close remove: " + item.Key);
					_aFilesNeed2Close.Remove(item.Key);
					// Removing an entry invalidates the live enumerator, so a new one is taken
					// after every removal and the walk restarts from the first remaining entry.
					enumerator = _aFilesNeed2Close.GetEnumerator();
					continue;
				}

				// DateTime.MinValue means no close-time request was recorded for this key; on
				// shutdown, Now minus MinValue is far over 500 ms, so such files take the normal
				// close path.
				DateTime requested = _aFilesRequested2HandleAfterClose.ContainsKey(item.Key) == true ? _aFilesRequested2HandleAfterClose[item.Key] : DateTime.MinValue;
				Log.Debug("OnHandlingPendingFiles: '" + addinFile.FullName + "'");

				// file no longer exist
				if (FileUtil.FileExists(addinFile.FullName) != FileUtil.FileExistsResult.Exists)
				{
					Log.Debug("OnHandlingPendingFiles - file no longer exist: " + addinFile.FullName);


					// Deletes the sibling file that has the same base name and a ".tmp" extension,
					// e.g. "C:\a\b.docx" gives "C:\a\b.tmp". The index > 0 check skips names with
					// no dot or with a dot only at the start.
					int index_tmp = addinFile.FullName.LastIndexOf(".");
					if (index_tmp > 0)
					{
						FileUtil.DeleteFile(addinFile.FullName.Substring(0, index_tmp) + ".tmp");
					}


					Log.Info("OnHandlingPendingFiles: file '" + addinFile.FullName + "' does not exists locally");
					_aFilesNeed2Close.Remove(item.Key);
					enumerator = _aFilesNeed2Close.GetEnumerator();
				}
				else
				{
					// represent a physical file
					officeObject = (addinFile as IWAddinFileCache).CachedOfficeDocument ?? OfficeApplication.GetOfficeDocument(addinFile.FullName, false);
					// The && binds tighter than ||, so ignoreLockedFile on its own lets a file
					// through even if it is still open in Office or locked on disk.
					if ((officeObject == null || OfficeApplication.IsFileOpened(addinFile.FullName) == false) && FileUtil.IsInUse(addinFile.FullName) == false || ignoreLockedFile)
					{
						IWDocument iwDocument = addinFile.WDocument;
						if (iwDocument != null)
						{
							// When the server cannot be reached the file stays queued and the loop
							// moves on without a new enumerator; isServerReachable stays false for
							// the retry decisions at the end.
							if (iwDocument.Server == null || !iwDocument.Server.IsReachable)
							{
								isServerReachable = false;
								continue;
							}
							else
							{
								isServerReachable = true;
							}
						}
						Log.Debug("OnHandlingPendingFiles - close " + addinFile.FullName);
						bool Cancel = false;
						IWCommandExecuteStatus ExecStatus;
						bool isToBeClosed = false;

						if (iwDocument != null)
						{
							// When the local file has no readable profile, the cached profile is
							// written back to it before the close is handled.
							IWDocument actualDocument = WDocProfileManager.GetWDocumentFromPath(addinFile.FullName);
							if (actualDocument == null)
							{
								Log.Warn(string.Format("{0} don't have weldaVo prf.", addinFile.FullName));
								actualDocument = addinFile.WDocument;
								if (actualDocument != null)
								{
									WDocProfileManager.WriteDocumentProfile(actualDocument, addinFile.FullName);
								}
							}
						}

						ExecStatus = default(IWCommandExecuteStatus);
						isToBeClosed = false;

						Log.Debug(string.Format("???checkpoint {0}", requested));
						bool closed = Attempt2CloseFileonShutdown(shutdown, ignoreLockedFile, ref officeObject, ref addinFile);
						bool handledOnShutdown = false;
						if (shutdown && (closed == false))
						{
							// On shutdown, a file whose close was requested less than 500 ms ago
							// is given to HandleFilePostAppExit and is not uploaded.
							// CancelAndRelaunch marks it as dealt with, so it is not treated as
							// cancelled.
							if ((DateTime.Now - requested).TotalMilliseconds < 500)
							{
								//just close host app without handling it
								Log.Warn("cannot handle the file on shutdown - " + addinFile.FullName);

								this._fileReleaseManager.HandleFilePostAppExit(addinFile);//3265544

								ExecStatus = IWCommandExecuteStatus.CommandExecuteCancelAndRelaunch;

								handledOnShutdown = true;
							}
						}

						if (!handledOnShutdown)
						{
							if (iwDocument != null)
							{
								// The null first argument means no Office document object is
								// passed; the file is found by its path.
								isToBeClosed = this.HandleFileClose(null, addinFile.FullName, ref Cancel, ref ExecStatus, ignoreLockedFile, false);
							}
							else
							{
								// A file with no profile is not closed through the server; only
								// its link shortcut is restored.
								HandleRestoreClassicLinkInDriveFile(addinFile);// DST 2917053 [hybrid cross doc linking] shortcut of the document get deleted from iM

							}
						}
						//This was required in case the document was closed. 
						//Mostly happens when the file is being closed in the C#.NET Code.
						//The other option  is to use synchronization context.
						enumerator = _aFilesNeed2Close.GetEnumerator();
						// The handlers above may change the dictionary, so the enumerator is
						// always renewed. On shutdown the entry is removed even if the close was
						// cancelled, so it is never retried after exit.
						if (shutdown || (!Cancel && ExecStatus != IWCommandExecuteStatus.Cancelled))
						{
							Log.Debug(String.Format("return : {0}, remove: {1} from FilesNeeds2Close", isToBeClosed, item.Key));
							_aFilesNeed2Close.Remove(item.Key);
							enumerator = _aFilesNeed2Close.GetEnumerator();
						}
					}
				}

				// The request time is dropped only after its file has left the close list.
				if (requested != DateTime.MinValue && _aFilesNeed2Close.ContainsKey(item.Key) == false)
					_aFilesRequested2HandleAfterClose.Remove(item.Key);
			}

			// handle files being need to be deleted
			if (_aFilesNeed2Del != null && _aFilesNeed2Del.Count > 0)
			{
				Log.Debug(String.Format("FilesNeed2Del's count: {0}", _aFilesNeed2Del.Count));
				enumerator = _aFilesNeed2Del.GetEnumerator();
				while (enumerator.MoveNext())
				{
					var item = enumerator.Current;
					IWAddinFile addinFile = item.Value;

					// file no longer existed
					if (addinFile == null || FileUtil.FileExists(addinFile.FullName) != FileUtil.FileExistsResult.Exists)
					{
						_aFilesNeed2Del.Remove(item.Key);
						enumerator = _aFilesNeed2Del.GetEnumerator();
						continue;
					}

					Log.Debug("OnHandlingPendingFiles: '" + addinFile.FullName + "'");
					// The document is looked up again for each delete item.
					officeObject = OfficeApplication.GetOfficeDocument(addinFile.FullName, true);

					// represent a physical file
					if (FileUtil.FileExists(addinFile.FullName) ==
					FileUtil.FileExistsResult.Exists &&
						FileUtil.IsInUse(addinFile.FullName) == false &&
						officeObject == null)
					{
						Log.Debug("OnHandlingPendingFiles - file no longer exist: " + addinFile.FullName + ".");

						if (FileUtil.DeleteFile(addinFile.FullName))
						{
							Log.Info("OnHandlingPendingFiles: file '" + addinFile.FullName + "' has been deleted from local.");
							// A failed delete leaves the entry queued for the next pass.
							_aFilesNeed2Del.Remove(item.Key);

							NotifyFileDeleted(addinFile);
							enumerator = _aFilesNeed2Del.GetEnumerator();
						}
					}
				}
			}
			// Escalation while files remain: on shutdown with the server reachable, retry once.
			// Without shutdown, restart the timer. Otherwise make a last pass that ignores locks
			// and closes open documents.
			if (_aFilesNeed2Close.Count > 0)
			{
				// retry is passed by ref, so the nested call sees it at 1 and cannot recurse
				// through this branch again.
				if ((isServerReachable && shutdown && retry < 1))
				{
					retry++;
					// This logs the delete count, not the close count.
					Log.Debug(String.Format("FilesNeed2Close's count: {0}, retry: {1}", _aFilesNeed2Del?.Count, retry));
					this.HandleTobeClosedFiles(shutdown, ref ignoreLockedFile, ref isServerReachable, ref retry);
				}
				else if (!shutdown)
				{
					_monitorFileCloseTimer.Start();
				}
				else if (!ignoreLockedFile && isServerReachable)
				{
					// The flag is by ref and set before the call, so the nested pass cannot enter
					// this branch again; recursion ends after at most one retry and one forced
					// pass.
					ignoreLockedFile = true;
					this.HandleTobeClosedFiles(shutdown, ref ignoreLockedFile, ref isServerReachable, ref retry);
				}
			}

			Log.TraceExit();
		}

		private bool Attempt2CloseFileonShutdown(bool shutdown, bool ignoreLockedFile, ref IWOfficeDocument officeObject, ref IWAddinFile addinFile)
		{
			bool closed = false;
			// A document is force-closed, discarding changes, only during the shutdown pass that
			// ignores locks, and only if the document says it should be handled after close.
			if (shutdown && ignoreLockedFile && officeObject != null && addinFile != null && officeObject.ShouldHandleAfterClose())
			{
				Log.Debug(string.Format("trying to {0} close file on shutting down.", addinFile.FullName));
				if (officeObject.Close(false))
				{
					Log.Debug("Closed " + addinFile.FullName + ".");
					closed = true;
				}
			}
			return closed;
		}

		#endregion

		#region Task pane

		public void WBSInitializeView()
		{
			IWAddinBackstageView BSView = GetWSBackstageViewOpenMenu();
			if (BSView != null)
			{
				BSView.ApplicationName = ApplicationName;
				BSView.ApplicationObject = this.Application;
				BSView.IntegratedApplication = this.OfficeApplication;
				// Folder and shortcut views are set up one after the other, each with its own
				// call.
				BSView.InitializeView(IWEnumBrowseObjectType.IW_DATASERVER_FOLDER);
				BSView.InitializeView(IWEnumBrowseObjectType.IW_SHORTCUTITEM);
			}
		}

		/// <summary>
		/// Check if WorkSite tab should be updated and update it. Invoked when user switched between the tabs.
		/// </summary>
		/// <param name="refreshCache"></param>
		/// <returns></returns>
		public bool Check4UpdateWBSView(bool refreshCache = false)
		{
			bool Updated = false;

			// The view is invalidated only when the backstage AutoUpdateView option is on, and the
			// default is off. The return value tells whether anything was invalidated.
			if (IsOptionEnabled("backstageView", "AutoUpdateView", false))
			{
				this.WBSInvalidateView(refreshCache);
				Updated = true;
			}
			return Updated;
		}

		/// <summary>
		/// Invalidate the view. this invalidates user tags of all visible menus and calls InvaliateCurrentView
		/// </summary>
		/// <param name="refreshCache">true to refresh cache.False if current view need only refresh. Currently recreate works</param>
		public void WBSInvalidateView(bool refreshCache = false)
		{
			IWAddinBackstageView BSView = GetWSBackstageViewOpenMenu();
			if (BSView != null)
			{
				BSView.ApplicationName = ApplicationName;
				BSView.ApplicationObject = this.Application;
				BSView.IntegratedApplication = this.OfficeApplication;
				BSView.InvalidateView(refreshCache);
			}
		}

		/// <summary>
		/// Invalidate the current view of the backstage open menu.
		/// </summary>
		public void WBSInvalidateCurrentView()
		{
			IWAddinBackstageView BSView = GetWSBackstageViewOpenMenu();
			if (BSView != null)
			{
				BSView.ApplicationName = ApplicationName;
				BSView.ApplicationObject = this.Application;
				BSView.IntegratedApplication = this.OfficeApplication;
				BSView.InvalidateCurrentView();
			}
		}
		#endregion

		#region Ribbon controls utilities

		public void OnWindowSelectionChanged()
		{
			if (BaseOfficeAppPatcher.IsApplicationVisible(this.Application))
			{
				// DST 2581199-2581224 update weldaVo control button as per the selection of the shortcut
				if (!InvalidateRibbonControls("weldaVo.InsertWorkSiteHyperLink"))
					return;
				// TL14489
				InvalidateRibbonControls("weldaVo.WorkSitePicture");
				InvalidateRibbonControls("weldaVo.WorkSiteOpen");
			}
		}
		/// <summary>
		/// Invalidate all the weldaVo controls in Ribbon menu.
		/// 
		/// </summary>
		/// <returns></returns>
		public void InvalidateweldaVoRibbonControls()
		{
			// Nothing is invalidated while the Office window is hidden. Each false return stops
			// the remaining invalidations.
			if (!BaseOfficeAppPatcher.IsApplicationVisible(this.Application)) return;
			if (!InvalidateRibbonControl("weldaVo.BSWorkSiteSave")) return;
			if (!InvalidateRibbonControl("weldaVo.BSWorkSiteSaveAsVersion")) return;
			if (!InvalidateRibbonControl("weldaVo.GetWServers")) return;

			#region if no WorkSite in WorkSite menu section
			// File
			InvalidateRibbonControls("weldaVo.WorkSiteNgcToggle");
			InvalidateRibbonControls("weldaVo.WorkSiteSave");
			InvalidateRibbonControls("weldaVo.WorkSiteSavenSync");
			InvalidateRibbonControls("weldaVo.WorkSiteSaveAsVersion");

			InvalidateRibbonControls("weldaVo.WorkSiteSaveAsFixedFormatDoc");// TL15776 in Excel and PPT

			if (!InvalidateRibbonControl("weldaVo.SyncOffline"))
				return;//DST 2597858 in offline mode crash


			InvalidateRibbonControls("weldaVo.CopyLink");
			InvalidateRibbonControls("weldaVo.SendReadonlyWorkSiteLink");
			InvalidateRibbonControls("weldaVo.SendEditWorkSiteLink");
			InvalidateRibbonControls("weldaVo.CopyReadonlyLinkNGC");
			InvalidateRibbonControls("weldaVo.CopyEditLinkNGC");

			InvalidateRibbonControls("weldaVo.DocActivities");
			InvalidateRibbonControls("weldaVo.EditProfile");
			InvalidateRibbonControls("weldaVo.Versions");
			//***** COLLABORATION MENU *************

			if (!InvalidateRibbonControls("weldaVo.GroupCoauthoring"))
				return;

			if (!InvalidateRibbonControl("weldaVo.CoauthorShare"))
				return;

			if (!InvalidateRibbonControl("weldaVo.CoauthorUnlock"))
				return;

			if (!InvalidateRibbonControl("weldaVo.CoauthorSync"))
				return;

			if (!InvalidateRibbonControl("weldaVo.CoauthorVersionHistory"))
				return;

			if (!InvalidateRibbonControl("weldaVo.CoauthorStop"))
				return;

			//TL16003
			if (!InvalidateRibbonControl("weldaVo.CoauthorWorklist"))
				return;

			// Send menu 1294&1313
			InvalidateRibbonControl("weldaVo.GroupSendMenu");
			InvalidateRibbonControl("weldaVo.GroupSendMenuNGC");
			InvalidateRibbonControl("weldaVo.SendWorkSiteLinkNGC");
			InvalidateRibbonControl("weldaVo.SendWorkSiteLinkNGC2");
			InvalidateRibbonControl("weldaVo.CopyLinkNGC");
			InvalidateRibbonControls("weldaVo.SendWorkSiteLink");

			// Insert
			InvalidateRibbonControls("weldaVo.InsertWorkSiteHyperLink");
			InvalidateRibbonControl("weldaVo.WorkSiteOpen");
			InvalidateRibbonControls("weldaVo.WorkSitePicture");
			InvalidateRibbonControls("weldaVo.WorkSiteFile");
			InvalidateRibbonControls("weldaVo.WorkSiteInsertFooter");

			//Review menu
			InvalidateRibbonControl("weldaVo.GroupWorkSiteReview");
			InvalidateRibbonControl("weldaVo.GroupWorkSiteReview2");
			InvalidateRibbonControls("weldaVo.WorkSiteCompareDocuments");
			InvalidateRibbonControls("weldaVo.WorkSiteCompareMergeDocuments");
			InvalidateRibbonControls("weldaVo.WorkSiteSelectDataSource");

			//Linking menu
			if (WOfficeSettings.OleLinking.FeatureEnabled)
				InvalidateRibbonControls("weldaVo.EditLinksToFiles");

			//Word
			if (_APPLICATION_NAME.ToLowerInvariant().Contains("word") && IsOptionEnabled("integration", "WordClauseFinder", false))
			{
				InvalidateRibbonControl("weldaVo.ClauseFinder");
				InvalidateRibbonControl("weldaVo.GroupResearch");
			}

			if (_APPLICATION_NAME.ToLowerInvariant().Contains("word") && string.IsNullOrEmpty(WOfficeUtil.GetCommonOptionValue("iwFirmID", null)) == false)
			{
				InvalidateRibbonControls("weldaVo.WorkSiteInsertField");
			}
				#endregion

			//BackStage Open menu
			if (!BackStageVisible && this._lastPreferredServer != this.ServerMgr.PreferredServer)//Do not update the ribbon menu while the back stage goes visible.
			{
				//Bug#1849270-Update ribbon when Preferred server changes.
				if (!InvalidateRibbonControl("imTopButtons.BrowseFolders"))
					return;
				if (!InvalidateRibbonControl("imTopButtons.BrowseFavorites"))
					return;
				if (!InvalidateRibbonControl("imGrpOpenInfo.FilterTypeAll"))
					return;
				if (!InvalidateRibbonControl("imGrpOpenInfo.FilterTypeLimit"))
					return;

				if (!InvalidateRibbonControl("imTopSaveButtons.BrowseFolders"))
					return;

				if (!InvalidateRibbonControl("imGrpSaveInfo.FilterTypeAll"))
					return;
				if (!InvalidateRibbonControl("imGrpSaveInfo.FilterTypeLimit"))
					return;

				// Recent-document slots are numbered 1 through 40 for both the Open and the SaveAs
				// lists, four controls per slot in each.
				for (int i = 1; i <= 40; i++)
				{
					//Open: recent docs
					if (!InvalidateRibbonControl("grpBoxWOpen.Recent.IMG.Open" + i.ToString()))
						return;
					if (!InvalidateRibbonControl("grpBoxWOpen.Recent.Open" + i.ToString()))
						return;
					if (!InvalidateRibbonControl("grpBoxWOpen.WhereUsed" + i.ToString()))
						return;
					if (!InvalidateRibbonControl("grpBoxWOpen.container.HorizontalSeparator" + i.ToString()))
						return;

					//SaveAs: recent docs
					if (!InvalidateRibbonControl("grpBoxWSave.Recent.IMG.Save" + i.ToString()))
						return;
					if (!InvalidateRibbonControl("grpBoxWSave.Recent.Save" + i.ToString()))
						return;
					if (!InvalidateRibbonControl("grpBoxWSave.WhereUsed" + i.ToString()))
						return;
					if (!InvalidateRibbonControl("grpBoxWSave.container.HorizontalSeparator" + i.ToString()))
						return;
				}
			}
		}

		#region invalidate functions

		/// <summary>
		/// Invalidate ribbon control. this invalidates user tags of all visible menu
		/// </summary>
		/// <param name="ribbonID">control id</param>
		/// <returns>true if succeeded false otherwise.</returns>
		private bool InvalidateRibbonControl(string ribbonID)
		{
			// Invalidation is posted to the sync context, so it runs later on that context's
			// thread and errors surface in the callback, not here. This method therefore always
			// returns true.
			SendOrPostCallback callBack = InvalidateControlCallBack();

			_syncContext.Post(callBack, ribbonID);
			return true;
		}

		/// <summary>
		/// returns the ContextCallBack Method for Invalidating RibbonControl.
		/// </summary>
		/// <returns></returns>
		private SendOrPostCallback InvalidateControlCallBack()
		{
			return new SendOrPostCallback(delegate (object x)
			{
				try
				{
					// A null ribbon turns the invalidation into a no-op.
					_ribbon?.InvalidateControl(x.ToString());
				}

				catch (Exception exc)
				{
					WProdCloudLog.PublishException(ExceptionType.Error, exc, string.Format("InvalidateRibbonControl: {0}", x));
				}
			});
		}

		/// <summary>
		/// Invalidates ribbon controls. this invalidates user tags of all visible menu
		/// </summary>
		/// <param name="ribbonID">control id</param>
		/// <returns>true if succeeded false otherwise.</returns>
		private bool InvalidateRibbonControls(string ribbonID)
		{
			try
			{
				// Support only 4 attempts.
				for (int i = 0; i < 4; i++)
				{
					// Checks the base ID and the suffixed forms: i=0 gives "X"; i=1..3 give "X1",
					// "X.1" through "X3", "X.3"; seven IDs in all.
					if (!InvalidateRibbonControl(ribbonID + (i >= 1 ? i.ToString() : "")))
						break;

					if (i >= 1)
					{
						if (!InvalidateRibbonControl(ribbonID + "." + i)) break;
					}

				}
				return true;
			}
			catch (Exception exc)
			{
				WProdCloudLog.PublishException(ExceptionType.Error, exc, ("InvalidateRibbonControl: " + ribbonID));
			}
			return false;
		}
		#endregion
		#endregion

		/// <summary>
		/// Identify when using the new Blocking collection.
		/// </summary>
		/// <returns>True if using the Timer, false if using Blocking Collection.</returns>
		private static bool HandleCloseWithTimer()
		{
			using (IfVelveMexRegistryKey key = VelveMexRegistry.CurrentUser().OpenSubKey("Software\\weldaVo\\Work\\10.0\\Client\\", false))
			{
				if (key != null)
				{
					int setting;
					// A missing or non-integer value parses to 0, which keeps the timer; only the
					// value 1 selects the blocking collection.
					int.TryParse(key.GetValue("UseBlockingCollection", 0).ToString(),out setting);

					if (setting == 1)
						return false;
				}
			}

			return true; // use the Timer
		}

		#region send WS file list to Outlook
		/// <summary>
		/// add file to _openedFiles [TL15781]
		/// </summary>
		/// <param name="wsFile"></param>
		/// <returns></returns>
		private bool Add2OpenedFiles(IWAddinFile wsFile)
		{
			if (wsFile == null)
				return false;

			string fileName = string.Empty;
			bool added = false;

			IWDocument iwDocument = wsFile.WDocument;
			if (iwDocument != null && !string.IsNullOrEmpty(iwDocument.FilePath))
			{
				// Paths are upper-cased so the same file is listed only once whatever its case.
				// The profile path is preferred over the full name.
				fileName = iwDocument.FilePath.ToUpperInvariant();
			}
			else if (!string.IsNullOrEmpty(wsFile.FullName))
			{
				fileName = wsFile.FullName.ToUpperInvariant();
			}
			if (string.IsNullOrEmpty(fileName))
			{
				return added;
			}

			if (!(_openedFiles.Contains(fileName)))
			{
				_openedFiles.Add(fileName);
				added = true;
			}

			return added;
		}

		/// <summary>
		/// Remove editing files from the internal file list on document close [TL15781]
		/// </summary>
		/// <param name="wsFile"></param>
		/// <returns></returns>
		private bool RemoveFromOpenedFiles(IWAddinFile wsFile)
		{
			if (wsFile == null)
				return false;
			bool removed = false;
			// Only the full name is checked here, while Add2OpenedFiles prefers the profile path,
			// so an entry added under a different profile path is not found.
			string fileName = wsFile.FullName?.ToUpperInvariant();

			if (string.IsNullOrEmpty(fileName))
				return removed;

			if (_openedFiles.Contains(fileName))
			{
				_openedFiles.Remove(fileName);
				removed = true;
			}
			return removed;
		}
		#endregion

		#region added for weldaVo Work Portable document - TL14404
		/// <summary>
		/// Check and validate if the file has been checked in to a WorkSite database and is bound with a newer profile information, this function shall export the cached version to override the exists one, or cancel commmand execution if it is not the lastest .
		/// </summary>
		/// <param name="wAddinBase"></param>
		/// <param name="wsFile"></param>
		/// <param name="cancelled"></param>
		private void ValidateFilePreSave2OtherType(IWAddinBaseInterface wAddinBase, ref IWAddinFile wsFile, ref bool cancelled)
		{
			bool DiscardWsFile = false;
			if (wsFile == null || String.IsNullOrEmpty(wsFile.FullName))
			{
				// When no file is given, the active document is used, and this method then owns
				// it; it is disposed after a successful save.
				GetActiveDocument4WAddinFile(WOptions, ref wsFile, true);
				DiscardWsFile = true;
			}
			if (wsFile == null || wAddinBase == null)
			{
				return;
			}

			if (OfficeApplication.IsFileOpened(wsFile.FullName) == false)
			{
				return;
			}
			IWDocument iwDocument = wsFile.WDocument;

			if (WPortableManager.IsPortableDocument(iwDocument) == false)
			{
				return;
			}

			// An upload is offered when the document's server or the preferred server was last
			// seen online.
			if (iwDocument.Server?.LastReachableStatus == IWEnumLastReachableStatus.IW_REACH_SERVER_LAST_ONLINE || ServerMgr.PreferredServer.LastReachableStatus == IWEnumLastReachableStatus.IW_REACH_SERVER_LAST_ONLINE)
			{
				DialogResult result = DialogResult.Yes;
				// Without UI, or under a unit test, the answer is Yes and the upload goes ahead.
				// No skips the upload and leaves cancelled unchanged.
				if (wAddinBase.IsUIVisible && wAddinBase.ContextItems.ObjectByName("weldaVo.UnitTest") == null)
				{
					result = iwMessageBox.Show(
						string.Format(LocalizableResources.PROMPT_UPLOAD_OFFLINE_FILE, wsFile.Name),
					   LocalizableResources._WELDAVO_NORMAL,
						MessageBoxButtons.YesNoCancel,
						MessageBoxIcon.Question);
				}

				if (result == DialogResult.Cancel)
				{
					cancelled = true;
					return;
				}

				if (result == DialogResult.Yes)
				{
					this.RemoveCachedFile(wsFile); // remove the FileCache object before saving the file, so the new file will be re-checked out and load

					bool SkipLinkUpdateDialog = false;
					this.SaveToweldaVo( // Save the file to the server.
						wsFile,
						null,
						IWEnumSaveDisposition.iwSaveAsNewVersion,
						wAddinBase.IsUIVisible,
						String.Empty,
						ref SkipLinkUpdateDialog,
						ref cancelled);

					if (cancelled == false)
					{
						if (DiscardWsFile)
						{
							(wsFile as IWAddinFileCache)?.Dispose();
						}

						// reload the file
						wsFile = null;
						// The caller's reference is replaced with the newly loaded active
						// document.
						this.GetActiveDocument4WAddinFile(this.WOptions, ref wsFile, true);
					}
				}
			}
		}
		#endregion

		#region OnBeforeClose

		// TL15898 & DST 2482894. After unsuccessful upload, release the file before closing
		private void NotifyFileBeforeClose(IWAddinFile wFile, out bool SkipSaveOnClose)
		{
			SkipSaveOnClose = false;
			if (wFile == null || string.IsNullOrEmpty(wFile.FullName))
			{
				return;
			}

			if (this.ManagedFileBeforeClose != null)
			{
				FileBeforeCloseEventArgs fbc = new FileBeforeCloseEventArgs();
				fbc.AddinFile = wFile;
				fbc.OfficeApplication = this.OfficeApplication;
				this.ManagedFileBeforeClose(this, fbc);
				// Subscribers may set SkipSaveOnClose through the event args; the last value set
				// is the one returned.
				SkipSaveOnClose = fbc.SkipSaveOnClose;
			}
		}

		private void NotifyFileDeleted(IWAddinFile wFile)
		{
			if (wFile == null || string.IsNullOrEmpty(wFile.FullName))
			{
				return;
			}

			if (this.ManagedDocumentDeleted != null)
			{
				FileDeletedEventArgs fd = new FileDeletedEventArgs();
				fd.FileName = wFile.FullName;
				this.ManagedDocumentDeleted(this, fd);
			}
		}
		#endregion
	}
}
