using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

using Com.weldaVo.IWAddinInterfaces;
using Com.weldaVo.iwCommandUtilities;
using Com.weldaVo.WorkOfficeAddIn.Patcher;
using weldaVo.IWInterfaces;
using weldaVo.iwCommands;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using weldaVo.Work.Integration.Objects;
using weldaVo.Work.Tools;
using Microsoft.Office.Interop.Visio;
using Microsoft.Office.Tools.Ribbon;

namespace Com.weldaVo.WorkOfficeAddIn
{
    #region Class Definition

    public partial class ConnectVisio : IDisposable
	{
		MiscUtils					_miscUtils;
		/// <summary>
		/// Set by Application_WindowActivated and cleared by Application_WindowChanged once the UI
		/// has been refreshed.
		/// </summary>
		bool						_bUpdateMenu;
		/// <summary>
		/// Full names of online drawings that are waiting for the post-save check.
		/// </summary>
		readonly ArrayList			_aPostSaveDocument;
		/// <summary>
		/// Maps a full name to the DMS document captured before the save, so its profile can be
		/// written back afterwards.
		/// </summary>
		readonly Hashtable			_aBeforeSaveDocument;
		Timer						_postSaveTimer;
		const int POST_SAVE_TIMER = 300;                            // defaults to 300 milliseconds
		readonly VisThisAddIn		_visThisAddin;
		Timer						_updateUITimer;
		const int UPDATE_UI_TIMER = 300;                            // defaults to 300 milliseconds
		readonly OfficeFileVisibleCache _officeFileVisibleCache = null;
		/// <summary>
		/// Name before a Save As. Null once a rename has been detected.
		/// </summary>
		string						_strOldfilename;
		Microsoft.Office.Interop.Visio.Document _doc;               // Use for delay UpdateCustomTaskPane

        #region Smart document related

        Timer _sdTimer;
        readonly List<object> _sdIgnore = null;                       // Only accessed in UI thread.
        Queue<object> _sdClose = null;                              // Only accessed in UI thread.
                                                                    // Used for closing SD in background.
        #endregion Smart document related

		internal event OnOfficeFileOpenHandler OnOfficeFileOpened;
		internal event OnOfficeFileCloseHandler OnOfficeFileClose;
		internal event OnUpdateUIHandler OnUpdateUI;

		#region Application event handling

		// Handle add-in startup
		internal void OnStartup()
		{
			Log.Info(string.Format("On Startup, PID {0}", Process.GetCurrentProcess().Id));
			Log.TraceEnter();
			var startTime = DateTime.Now;

			if (_wsCmdMgr == null)
			{
				Log.TraceExit("CommandsManager is null.");
				return;
			}

			// The event handling here is just preventing the binding of events,
			// for avoiding the conflict of event triggering when we open and manipulate docs.
			// The event handling number should be consider as started already at the start up time,
			// then when all the office files are handled, then we can leave the event handling.
		    bool eventHandling = _wsCmdMgr.EnterOfficeEventHandling() > 0;

            BaseOfficeAppPatcher.AddDoNotDisableLlst(_visThisAddin.VisApplication);

            if (_visThisAddin.VisApplication.Visible)
            {
                CheckOpenedDocumentOnStartup();
            }

            if (_visThisAddin.VisApplication.Visible &&
                _visThisAddin.VisApplication.Documents.Count > 0)
            {
                foreach (Document doc in _visThisAddin.VisApplication.Documents)
                {
                    IWAddinFile addinFile = _wsCmdMgr.GetOrAddWAddinFile(doc, doc.FullName);
                    // The visibility cache must know the document before HandleOpenedFile decides
                    // whether to handle it.
                    _officeFileVisibleCache.OnFileNewOrOpen((addinFile as IWAddinFileCache).CachedOfficeDocument);

                    // This 'HandleOpenedFile' is needed to prompt for filing option at the office startup in certain conditions.
                    var handleWeldaVoStatus = IWCommandExecuteStatus.None;
                    IWAddinFile newAddinFile;
                    IWAddinDetectConflictWithDrive returnFromAttemptResolveConflict;
                    bool activeFileClosed;
                    _wsCmdMgr.HandleOpenedFile(
                        addinFile,
                        ref handleWeldaVoStatus,
                        IWEnumAttemptFileOperation.IW_ATTEMPT_EDIT,
                        out newAddinFile /* unused because replaced files not supported for open in Visio */,
                        out returnFromAttemptResolveConflict /* unused for Visio, does not report the output */,
                        out activeFileClosed /* unused for opening at startup*/);

                    // A null value is accepted. Only a replacement that holds a Visio document
                    // raises OnOfficeFileOpened.
                    RaiseOfficeFileOpenEvent(newAddinFile);
                    (addinFile as IWAddinFileCache)?.DisposeCachedOfficeDocument();
                }
            }

			if (eventHandling)
			{
			    _wsCmdMgr.LeaveOfficeEventHandling();
			}

			new WStartupRegKeyHandlerCmd().Execute();
			Log.TraceExit(string.Format("Automation: OnStartup, time : {0} ms", (DateTime.Now - startTime).TotalMilliseconds));
		}

        private void RaiseOfficeFileOpenEvent(IWAddinFile newAddinFile)
        {
            // A replacement with no Office object gets its document fetched and cached, keeping
            // the file held briefly.
            if (newAddinFile != null && newAddinFile.Object == null)
            {
                // Retain the office document (locked) for a short time
                var officeDoc = _wsCmdMgr.OfficeApplication?.GetOfficeDocument(newAddinFile.FullName, false);
                (newAddinFile as IWAddinFileCache).CachedOfficeDocument = officeDoc;
            }

            // Replacing the weldavo changed the open file
            if ((newAddinFile?.Object as Document) is Document docReplaced)
            {
                OnOfficeFileOpened?.Invoke(this,
                    new OfficeDocumentCallbackEventArgs(docReplaced, string.Empty));
                (newAddinFile as IWAddinFileCache)?.DisposeCachedOfficeDocument();
            }
        }

		// Handle add-in shutdown
		internal void OnShutdown()
		{
			Log.Info(string.Format("On Shutdown, PID {0}", Process.GetCurrentProcess().Id));
			Log.TraceEnter();
			if (_wsCmdMgr == null)
			{
				Log.TraceExit("CommandsManager is null.");
				return;
			}

			_wsCmdMgr.OnShutdown();
			_wsCmdMgr = null;

			Log.TraceExit();
		}

		private void Application_DocumentCreated(Document doc)
		{
			if (_wsCmdMgr == null || doc == null)
			{
				return;
            }

            Log.TraceEnter();
            bool bEventHandling = false;

            // By default Visio will show new drawing embedded in side an ActiveX control (InPlace edit), so we need
            // to see if active window is visible check if window is visible or not to determine if it is inside a host contol.

            IWOfficeDocument document = _officeFileVisibleCache.OnFileNewOrOpen(doc, _visThisAddin.VisApplication);
            // Embedded or hidden drawings are skipped unless the visibility cache asks for them.
            // The COM reference is still released.
            if (IsEmbeddedOrHidden(doc) && !_officeFileVisibleCache.ShouldHandleFile(document))
            {
                //this is an embedded visio file
                //Use End_DocMethod instead of locking around as we do not want the locking
                End_Document(doc, bEventHandling);
                Log.TraceExit();
                return;
            }

            if (_visThisAddin.VisApplication.Visible)
            {
                using (var objWOfficeDocument = WOfficeDocumentFactory.CreateOfficeDocument(doc, _visThisAddin.VisApplication))
                {
                    if (objWOfficeDocument != null && !objWOfficeDocument.IsOperatingInsideOtherContainer())
                    {
                        Log.Debug("isEmbedded = false, name: " + doc.FullName);

                        // The new-file workflow runs only when both preProfile options are
                        // enabled. A missing option counts as disabled.
                        if (!_wsCmdMgr.IsOptionEnabled("preProfile", "Visio", false) ||
                            !_wsCmdMgr.IsOptionEnabled("preProfile",
                                "enableProfilingNewFile", false))
                        {
                            // Bug 25118 - Optional New File workflow
                            // Now there is no extra task to do when a new file is created, simply return.
                            // If this is a smart document it will be ignored because it will not have a path.
                            End_DocumentCreated(doc, false);
                            Log.TraceExit();
                            return;
                        }
                        else      // require the new file workflow
                        {
                            // Event handling is entered only for the new-file workflow.
                            // End_DocumentCreated leaves it.
                            bEventHandling = (_wsCmdMgr.EnterOfficeEventHandling() > 0);
                            _wsCmdMgr.WNewWorkSiteFile();
                        }
                    }
                }
            }

            End_DocumentCreated(doc, bEventHandling);

            Log.TraceExit();
        }

		void End_DocumentCreated(Document doc, bool locked)
		{
            // A new drawing has an empty Path until it is saved, so no DMS profile is looked up.
            IWDocument wDoc = string.IsNullOrEmpty(doc.Path) ? null :
							  _wsCmdMgr.GetWDocumentByPath(doc.FullName);

            WPlugInHost host = WPlugInHost.ThisHost;
            if (host != null)
            {
                VisioPlugInHost.SupportedActions action = VisioPlugInHost.SupportedActions.New;
                WOfficeEventArgs args = new WOfficeEventArgs()
                {
                    DocumentProfile = wDoc != null ? WDocumentProfile.Parse(wDoc) : null,
                    OfficeDocument = doc,
                    ServerName = wDoc?.Server?.Display_name
                };

                host.OnAction(action, args);
            }
            
			End_Document(doc, locked);

			// The UI refresh is deferred to the timer, so a burst of events refreshes it once.
			_updateUITimer.Start();
		}

		/// <summary>
		/// Releases the COM reference to doc, then leaves event handling when the caller entered
		/// it.
		/// </summary>
		void End_Document(Document doc, bool locked)
		{
			ComUtil.ComRelease(doc);
			if (locked)
				_wsCmdMgr.LeaveOfficeEventHandling();
		}

		void Application_DocumentOpened(Document doc)
		{
			Log.TraceEnter();

			string oldName = "";
			if (_wsCmdMgr == null || doc == null)
			{
				Log.TraceExit("null object.");
				return;
			}

            // Event handling is entered on every path past this point. End_DocumentOpen leaves it
            // on every return, including after the catch.
            bool eventHandling = _wsCmdMgr.EnterOfficeEventHandling() > 0;

			IWAddinFile addinFile = null;
			bool activeFileClosed = false;
			try
			{
				oldName = doc.FullName;
				Log.Debug(string.Format("filename: {0}, file size: {1}", oldName, FileUtil.FileSize(oldName)));
                addinFile = _wsCmdMgr.GetOrAddWAddinFile(doc, oldName);
                _officeFileVisibleCache.OnFileNewOrOpen((addinFile as IWAddinFileCache).CachedOfficeDocument);
                if (!ShouldHandleFileEvent(addinFile))
				{
                    Raise_PluginDocumentOpenedEvent(doc, addinFile?.WDocument);
                    End_DocumentOpen(eventHandling);
					Log.TraceExit();
					return;
				}

				switch (addinFile?.FileType)
				{
					case EnumFileType.Online:
						OnOnlineDocumentOpen(addinFile, out activeFileClosed);
						break;
					case EnumFileType.SmartDocument:
						OnSmartDocumentOpen(doc, out activeFileClosed);
						break;
					case EnumFileType.Temporary:
					case EnumFileType.enReferencedFile:
						// A read-only drawing is checked against the drive as a read-only open.
						_wsCmdMgr.DetectConflictWithDrive(addinFile,
							doc.ReadOnly != 0 ? IWEnumAttemptFileOperation.IW_ATTEMPT_READONLY : IWEnumAttemptFileOperation.IW_ATTEMPT_EDIT,
							out activeFileClosed);
						break;

                    default:
                        Raise_PluginDocumentOpenedEvent(doc, addinFile?.WDocument);
                        End_DocumentOpen(eventHandling);
                        Log.TraceExit($"Unhandled type {addinFile?.FileType}");
                        return;
				}

			}
			catch (Exception ex)
			{
				WProdCloudLog.PublishException(ExceptionType.Critical, ex, $"PresentationOpen : {oldName}");
                using (new EnableThemingInScope(true))
                {
                    iwErrorBox.Show(String.Format(global::weldaVo.Common.Properties.LocalizableResources.ERROR_DOCOPEN, oldName), ex);
                }
            }

			// When handling closed the active file, the add-in file is not disposed and plug-ins
			// get no open event.
			if (!activeFileClosed)
			{
                (addinFile as IWAddinFileCache)?.Dispose();
                Raise_PluginDocumentOpenedEvent(doc, addinFile?.WDocument);
                Log.TraceExit("filename: " + oldName);
			}
			else
			{
				Log.TraceExit();
			}

			End_DocumentOpen(eventHandling);
		}

        private static void Raise_PluginDocumentOpenedEvent(Document doc, IWDocument wDoc)
        {
            // We need to send out the event here after file checking
            WPlugInHost host = WPlugInHost.ThisHost;
            if (host == null) return;

            VisioPlugInHost.SupportedActions action = VisioPlugInHost.SupportedActions.Open;
            WOfficeEventArgs args = new WOfficeEventArgs()
            {
                DocumentProfile = wDoc != null ? WDocumentProfile.Parse(wDoc) : null,
                OfficeDocument = doc,
                ServerName = wDoc?.Server?.Display_name
            };
            host.OnAction(action, args);
        }

        void End_DocumentOpen(bool locked)
        {
            // Updating the UI whenever a presentation is open and the checked out files doesn't show up in the IDE task pane until doccument is opened form imComplete
            _updateUITimer.Start();

            if (locked)
            {
                _wsCmdMgr.LeaveOfficeEventHandling();
            }
        }

 		void Application_BeforeDocumentSaveAs(Document doc)
		{
			if (_wsCmdMgr == null)
			{
				return;
			}

			Log.TraceEnter();

			bool bEventHandling = _wsCmdMgr.EnterOfficeEventHandling() > 0;

			IWAddinFile addinFile = null;
			try
			{
				// This name is compared in Application_BeforeDocumentSave to find a rename that
				// arrives with no new-name event. It is cleared there once a change is seen.
				_strOldfilename = doc.FullName;
                // Dropping the cached entry first makes GetOrAddWAddinFile build the add-in file
                // again from the document's current state.
                _wsCmdMgr.RemoveCachedFile(doc.FullName);
				addinFile = _wsCmdMgr.GetOrAddWAddinFile(doc, doc.FullName);

				if (IsEmbeddedOrHidden(doc) && !_officeFileVisibleCache.ShouldHandleFile((addinFile as IWAddinFileCache).CachedOfficeDocument))
				{
					Log.TraceExit();
					return;
				}

				IWDocument existingDoc = addinFile?.WDocument;

				WOfficeBeforeSaveEventArgs args = new WOfficeBeforeSaveEventArgs
				{
					DocumentProfile = existingDoc != null ? WDocumentProfile.Parse(existingDoc) : null,
					OfficeDocument = doc,
					ServerName = existingDoc?.Server?.Display_name,
					SaveAsUI = -1
				};
				WPlugInHost.ThisHost?.OnAction(VisioPlugInHost.SupportedActions.SessionSaveAs, args);
				// Plug-ins are notified before this check, even for templates and local files.
				// Those file types, and any plug-in cancel, end the handling here.
				if (args.Cancel ||
					addinFile == null ||
                    addinFile.FileType == EnumFileType.Unknown ||
					addinFile.FileType == EnumFileType.Temporary)
				{
					Log.TraceExit("Plugin canceled BeforeDocSaveAs : name: " + doc.FullName);
					return;
				}

				if (!ShouldHandleFileEvent(addinFile))
				{
					Log.TraceExit("Should not handle " + doc.FullName + " before save.");
					return;
				}

				if (addinFile.FileType == EnumFileType.Online)
				{
					OnOnlineBeforeDocumentSave(doc, existingDoc);
				}

				Log.TraceExit("BeforeSave : name: " + doc.FullName);
				return;
			}
			catch (Exception ex)
			{
				WProdCloudLog.PublishException(ExceptionType.Critical, ex);
                using (new EnableThemingInScope(true))
                {
                    iwErrorBox.Show(String.Format(global::weldaVo.Common.Properties.LocalizableResources.ERROR_DOCSAVE, doc.FullName), ex);
                }
            }
            finally
			{
                (addinFile as IWAddinFileCache)?.Dispose();
                End_Document(doc, bEventHandling);
			}
		}

		void Application_BeforeDocumentSave(Document doc)
		{
			if (_wsCmdMgr == null)
			{
				return;
			}

			Log.TraceEnter();

			bool bEventHandling = _wsCmdMgr.EnterOfficeEventHandling() > 0;

			IWAddinFile addinFile = null;
			try
			{
                addinFile = _wsCmdMgr.GetOrAddWAddinFile(doc, doc.FullName);

				if (IsEmbeddedOrHidden(doc) && !_officeFileVisibleCache.ShouldHandleFile((addinFile as IWAddinFileCache).CachedOfficeDocument))
				{
					Log.TraceExit();
					return;
				}

				IWDocument existingDoc = addinFile?.WDocument;

                WOfficeBeforeSaveEventArgs args = new WOfficeBeforeSaveEventArgs
                {
                    DocumentProfile = existingDoc != null ? WDocumentProfile.Parse(existingDoc) : null,
                    OfficeDocument = doc,
                    ServerName = existingDoc?.Server?.Display_name,
                    SaveAsUI = -1
                };
                WPlugInHost.ThisHost?.OnAction(VisioPlugInHost.SupportedActions.BeforeSave, args);
				// Plug-ins are notified before this check, even for templates and local files.
				// Those file types, and any plug-in cancel, end the handling here.
				if (args.Cancel ||
					addinFile == null ||
                    addinFile.FileType == EnumFileType.Unknown ||
					addinFile.FileType == EnumFileType.Temporary)
				{
					Log.TraceExit("Plugin cancel " + doc.FullName + " in the BeforeSave event");
					return;
				}

				if (!ShouldHandleFileEvent(addinFile))
				{
					Log.TraceExit("Should not handle name: " + doc.FullName + " in the current event.");
					return;
				}

				// A declared record that is not read-only is saved to the DMS as a new version,
				// and the online post-save step is skipped.
				if (addinFile?.WDocument != null && addinFile.WDocument.Is_Declared && doc.ReadOnly == 0)
				{
					Log.Debug("Handle Before document Save: '" + doc.FullName + "' has been declared as record.");

				    // Saving repeats for as long as SaveToweldaVo asks for a retry. Each pass may
				    // involve the user again.
				    bool bClose = false, bRetry = false;
				    do
				    {
				        _wsCmdMgr.SaveToweldaVo(addinFile,
				            null,
				            IWEnumSaveDisposition.iwSaveAsNewVersion,
				            _visThisAddin.VisApplication.Visible, string.Empty, ref bClose, ref bRetry);
				    } while (bRetry);

                    Log.TraceExit("Handle BeforeSave event : name: " + doc.FullName + " is declared.");
					return;
				}

				if (addinFile.FileType == EnumFileType.Online)
				{
					OnOnlineBeforeDocumentSave(doc, existingDoc);
				}

				Log.TraceExit("Handle BeforeSave event : name: " + doc.FullName + ".");
				return;
			}
			catch (Exception ex)
			{
				WProdCloudLog.PublishException(ExceptionType.Critical, ex);
                using (new EnableThemingInScope(true))
                {
                    iwErrorBox.Show(String.Format(global::weldaVo.Common.Properties.LocalizableResources.ERROR_DOCSAVE, doc.FullName), ex);
                }
            }
            finally
			{
                (addinFile as IWAddinFileCache)?.Dispose();
				bool bKeepDoc = false;

				// bug 18508- In some instances, we won't get a "document new name" event in
				// weldaVo Work, so check following -
				// if the file name is changed, the call DocumentWindowActivate,
				// to make sure that we update weldaVo tab - Irrespective of file is profile or not.
				if (!string.IsNullOrEmpty(_strOldfilename) && 
                    !_strOldfilename.Equals(doc.FullName, StringComparison.OrdinalIgnoreCase))
				{
					_doc = doc;
					bKeepDoc = true;
					_updateUITimer.Start();
					_strOldfilename = null;
				}

				// A drawing kept for the timer is released there, after its task pane is updated.
				End_Document(bKeepDoc ? null : doc, bEventHandling);
			}
		}

		void OnOnlineBeforeDocumentSave(Document doc, IWDocument wDoc)
		{
			AddDocumentToPostSave(doc, wDoc);
		}

		void Application_BeforeDocumentClose(Document doc)
		{
			if (_wsCmdMgr == null || doc == null)
			{
				return;
			}

			Log.TraceEnter();

			// Check for Close Document Methods here.
			// If the local DB ( User Profile) is used then the file is not profiled yet.
			// We shall only profile the file if it is just saved
			// If close flow is initiated by document the document is not yet saved
			// SO we need to profile it
			bool cancel = false;
			bool activeFileClosed = false;
			string curDocName = string.Empty;
			IWAddinFile ownerFile = null;
			try
			{
				curDocName = doc.FullName;

				if (!ShouldHandleFileOnClose(doc, out ownerFile))
				{
					Raise_PluginBeforeCloseEvent(doc, ownerFile, ref cancel);

                    Log.TraceExit("DocumentBeforeClose should not handle: " + curDocName + ".");
					return;
				}

				// The file leaves the ignore list, so if it is opened again later it is handled as
				// a smart document once more.
				RemoveFromIgnoredSmartDocumentList(doc.FullName);
				cancel = false;
				Raise_PluginBeforeCloseEvent(doc, ownerFile, ref cancel);
				if ((ownerFile.FileType == EnumFileType.Unknown && !string.IsNullOrEmpty(doc.Path)) || cancel)
				{
					Log.TraceExit(string.Format("DocumentBeforeClose {0}, will not be handle for {1}.", curDocName, ownerFile.FileType));
					return;
				}

				// This flag records whether event handling was entered, and End_BeforeDocClose
				// receives it as "locked". The returns above this line leave it false, so nothing
				// is left that was never entered.
				activeFileClosed = _wsCmdMgr.EnterOfficeEventHandling() > 0;

				// We need to check if to weldaVo or not, because BB will close a file
				// using Word.document.close, when the file is opened in the Active mode.
				if (ownerFile.WDocument == null)
				{
					Log.TraceExit("DocumentBeforeClose will only handle weldavo file: " + curDocName);
					return;
				}

				if (Log.IsDebugEnabled && !ownerFile.WDocument.IsVirtual)
				{
					Log.Debug(string.Format("Document : {0} {1}. ", curDocName,
						WDocumentManager.IsWorkSiteFileModified(ownerFile.WDocument, _wsCmdMgr.WOptions,
							false)
							? "has been modified"
							: "has not been changed."));
				}

				Log.Debug("Fire DocumentBeforeClose events");
				IWEnumCallbackStatusType callbackStatusType = IWEnumCallbackStatusType.Continue;

				_wsCmdMgr.GetAddinCommandExtensibility()
					.Fire_DocumentBeforeClose(doc, _wsCmdMgr.WOptions, _wsCmdMgr.ContextItems, out callbackStatusType);

				Log.Debug(string.Format("BeforeClose: - WeldaVo IWEnumCallbackStatusType's status :{0}",
						   callbackStatusType));

				if (callbackStatusType == IWEnumCallbackStatusType.Cancel)
				{
					cancel = true;
					Log.TraceExit("DocumentBeforeClose No action if user choose to cancel the Close = " + curDocName);
					return;
				}

				// Different from Word - we no longer use cancel event of this event
				cancel = true;

				bool bCanDocClose = false, bIsDocSaved = false, bCloseCanceled = false;

				if (_miscUtils == null)
				{
					_miscUtils = _wsCmdMgr.MiscUtils;
				}

				// The document leaves the post-save list before close handling, so the timer does
				// not process a file that is closing.
				RemoveDocumentFromPostSave(doc);

				ActiveModeFileCloseHelper(ref bCanDocClose, ref bIsDocSaved, ref doc, ref bCloseCanceled);

				if (bCloseCanceled)
				{
					Log.TraceExit("Close " + curDocName + " canceled.");
					return;
				}

				Log.Debug($"Word::DocumentBeforeClose: - Can document Close:{bCanDocClose}, Is Document saved(value of isDocSaved):{bIsDocSaved}, Is document saved(value of document.Saved):{doc.Saved}");

				if (bCanDocClose && bIsDocSaved)
				{
					cancel = false;

					Log.Debug(string.Format("Visio::DocumentBeforeClose:-is weldaVo file:{0}, Length of document path:{1}",
							(ownerFile.WDocument != null), doc.Path.Length));

					// Setting Saved to true means Visio no longer reports the drawing as having
					// unsaved changes when it closes.
					if (!doc.Saved)
					{
						doc.Saved = bIsDocSaved;
                    }
				}
				else if (bCanDocClose)
				{
					cancel = false;
				}
                Log.Debug($"Visio::BeforeDocumentClose - Final Values: - to be closed:{doc.FullName}, close to be canceled:{cancel}, is saved:{doc.Saved}, size:{FileUtil.FileSize(doc.FullName)}");
            }
			catch (Exception ex)
			{
				WProdCloudLog.PublishException(ExceptionType.Critical, ex);
				string tmpErrorMsg = string.Format(global::weldaVo.Common.Properties.LocalizableResources.ERROR_DOCCLOSE, curDocName);
                using (new EnableThemingInScope(true))
                {
                    iwErrorBox.Show(tmpErrorMsg, ex);
                }
            }
            finally
			{
				End_BeforeDocClose(doc, cancel, activeFileClosed, ownerFile);
                (ownerFile as IWAddinFileCache)?.Dispose();
            }

			Log.TraceExit();
		}

        static void Raise_PluginBeforeCloseEvent(Document doc, IWAddinFile wAddinFile, ref bool Cancel)
        {
            WOfficeEventArgs args = new WOfficeEventArgs
            {
                DocumentProfile = wAddinFile?.WDocument != null ? WDocumentProfile.Parse(wAddinFile.WDocument) : null,
                OfficeDocument = doc,
                ServerName = wAddinFile?.WDocument?.Server?.Display_name
            };
            // A plug-in cancel can only set Cancel to true. It never clears a cancel that is
            // already set.
            WPlugInHost.ThisHost?.OnAction(VisioPlugInHost.SupportedActions.AfterClose, args);

            if (args.Cancel)
                Cancel = true;
        }

        void End_BeforeDocClose(Document doc, bool Cancel, bool locked, IWAddinFile wAddinFile)
		{
			// Since we move the DocumentClose to the beforeclose event, we will fire the event if user choose not to cancel.
			// because after firing the event it cannot be cancelled at all.
			if (!Cancel)
			{
				OnOfficeFileClose?.Invoke(this, new OfficeDocumentCallbackEventArgs(doc, doc.FullName));
			}

            // Files with a DMS profile update the ribbon's controls only. All other files
            // request a full update.
            OnUpdateUI?.Invoke(this, new OfficeUIEventArgs(wAddinFile?.WDocument != null
                ? EnumUIUpdateType.RibbonNoBackstage
                : EnumUIUpdateType.All));

            if (locked)
				_wsCmdMgr.LeaveOfficeEventHandling();
		}

		void Application_DocumentCloseCanceled(Document doc)
		{
			Log.TraceEnter();

            IWAddinFile wAddinFile = null;
			try
			{
				wAddinFile = _wsCmdMgr.GetOrAddWAddinFile(doc, doc?.FullName);

				if (IsEmbeddedOrHidden(doc) && !_officeFileVisibleCache.ShouldHandleFile((wAddinFile as IWAddinFileCache).CachedOfficeDocument))
				{
					Log.TraceExit();
					return;
				}

				IWDocument existingDoc = wAddinFile?.WDocument;
				WOfficeEventArgs args = new WOfficeEventArgs
				{
					DocumentProfile = existingDoc != null ? WDocumentProfile.Parse(existingDoc) : null,
					OfficeDocument = doc,
					ServerName = existingDoc?.Server?.Display_name
				};
				WPlugInHost.ThisHost?.OnAction(VisioPlugInHost.SupportedActions.CloseCancelled, args);
				if (args.Cancel)
				{
					Log.TraceExit();
					return;
				}

				// After a close is cancelled, the file stops being monitored unless a plug-in
				// cancels.
				_wsCmdMgr.RemoveMonitoredFile(wAddinFile);
				Log.TraceExit();
				return;
			}
			catch (Exception ex)
			{
				WProdCloudLog.PublishException(ExceptionType.Critical, ex);
			}
            finally
            {
                (wAddinFile as IWAddinFileCache)?.Dispose();
                End_Document(doc, false);
            }
		}

		void Application_WindowChanged(Window Window)
		{
			// The refresh runs once, after the first visible window change that follows an
			// activation. It then clears the flag and the last active file.
			if (Window.Visible
			    && _bUpdateMenu && _visThisAddin.VisApplication.Visible)
			{
				bool bEventHandling = _wsCmdMgr.EnterOfficeEventHandling() > 0;

				OnUpdateUI?.Invoke(this, new OfficeUIEventArgs(EnumUIUpdateType.All));
				_bUpdateMenu = false;
				SetLastActiveFile(null);

				if (bEventHandling)
				{
					_wsCmdMgr.LeaveOfficeEventHandling();
				}
			}
			// The Window COM reference is released on every path.
			ComUtil.ComRelease(Window);
		}

		void Application_WindowActivated(Window Window)
		{
			bool bEventHandling = _wsCmdMgr.EnterOfficeEventHandling() > 0;

			// name the paramter Window - since the 'window' may be 'PC' keyword
			// see http://support.microsoft.com/kb/824567 for more details
			if (!Window.Visible)
			{
				// name the paramter Window - since the 'window' may be 'PC' keyword
				// see http://support.microsoft.com/kb/824567 for more details
				ComUtil.ComRelease(Window);
				Log.Debug("Skip hidden window in WindowActivated");
				if (bEventHandling)
				{
					_wsCmdMgr.LeaveOfficeEventHandling();
				}
				return;
			}

			if (!_bUpdateMenu)
			{
				_bUpdateMenu = true;
			}

			//bug28480 - Have the add-in update its internal model of which document is currently active
			SetLastActiveFile(Window?.Document);
            ComUtil.ComRelease(Window);

			if (bEventHandling)
			{
				_wsCmdMgr.LeaveOfficeEventHandling();
			}
		}

		void Application_SelectionChanged(Window Window)
		{
			if (Window.Visible)
			{
				_wsCmdMgr?.OnWindowSelectionChanged();
			}
			// The Window COM reference is released whether or not the window is visible.
			ComUtil.ComRelease(Window);
		}

		// If answe yes to the question but the document is closed after Start UP event. We need to deal with it.
		void CheckOpenedDocumentOnStartup()
		{
			Log.TraceEnter();
			bool handled = false;
			try
			{
				Microsoft.Office.Interop.Visio.Application visioApp = _visThisAddin.VisApplication;
				// On startup only the active document is checked, and only when its window is
				// visible.
				if (visioApp.Documents.Count > 0)
				{
                    Document visioDoc = visioApp.ActiveDocument;
					//Check if the file is loaded successfully in Visio 
					if (visioDoc != null && visioDoc.Application.ActiveWindow != null)
					{
						if (visioDoc.Application.ActiveWindow.Visible)
						{
							if (OfficeFileInspector.GetFileType(visioApp, visioDoc, visioDoc?.FullName) ==
								EnumFileType.SmartDocument)
							{
								HandleOpenedSmartDocumentOnStartup(visioDoc);
								handled = true;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				WProdCloudLog.PublishException(ExceptionType.Critical, ex, "HandleOpenedDocumentOnStartup");
			}

			Log.TraceExit($"{handled}.");
		}

		void HandleOpenedSmartDocumentOnStartup(Document doc)
		{
			Log.TraceEnter();
			IWCommandExecuteStatus status = IWCommandExecuteStatus.None;
			IWAddinFile addinFile = _wsCmdMgr.GetOrAddWAddinFile(doc, doc.FullName);

			IWAddinFile replacedFile;
			_wsCmdMgr.HandleOpenedSmartDocument(addinFile, ref status, out replacedFile);
			// The drawing is closed only when the user renamed the runaway copy and a replacement
			// exists.
			if (status == IWCommandExecuteStatus.FileClosed &&
				replacedFile != null)
			{
				//Close opened document - we are not going to show timeout message for this case.
				doc.Close();
			}
			Log.TraceExit();
		}

		bool ShouldHandleFileEvent(IWAddinFile addinFile, bool supportNewFile = false)
		{
			Log.TraceEnter();

			if (addinFile == null || _wsCmdMgr == null || _wsCmdMgr.OfficeApplication == null)
			{
				Log.TraceExit();
				return false;
			}

			bool shouldHandle = false;

			Document doc = addinFile.Object as Document;
			if (IsEmbeddedOrHidden(doc) && !_officeFileVisibleCache.ShouldHandleFile((addinFile as IWAddinFileCache).CachedOfficeDocument))
			{
				Log.TraceExit();
				return false;
			}

			Documents visioDocs = _visThisAddin.VisApplication.Documents;
			if (doc != null && visioDocs.Count > 0)
			{
				// A drawing that was never saved has no path, so FullName equals Name. Such
				// drawings pass only when supportNewFile is set.
				if (supportNewFile || doc.FullName != doc.Name)
				{
					// URLs are skipped unless the file is classified as a web file.
					if (!UrlUtil.IsValidURL(doc.FullName, true) || addinFile.FileType == EnumFileType.enWebFile)
					{
						shouldHandle = true;
					}
				}
			}

			Log.TraceExit("return : " + shouldHandle + ", app visible : " +
				_visThisAddin.VisApplication.Visible);
			return shouldHandle;
		}

		// case open from weldaVo, local, Explorer, MRU, etc... - call weldaVo work api for these methods (HandleOpenedFile)
		void OnOnlineDocumentOpen(IWAddinFile addinFile, out bool activeFileClosed)
		{
			activeFileClosed = false;

			Document doc = addinFile?.Object as Document;
			if (doc == null)
			{
				return;
			}

			Log.Debug(String.Format("filename: {0}, application visible: {1}, file size: {2}", doc.FullName, _visThisAddin.VisApplication.Visible, FileUtil.FileSize(doc.FullName)));

			string docOldFullName = doc.FullName;
			Microsoft.Office.Interop.Visio.Application app = doc.Application;
			IWCommandExecuteStatus handleWeldaVoStatus = IWCommandExecuteStatus.None;
			IWAddinFile addinFileReplaced;
			IWAddinDetectConflictWithDrive newAddinFile;

			// When Visio is hidden or the drawing is read-only, the file is opened as read-only in
			// the DMS.
			_wsCmdMgr.HandleOpenedFile(addinFile, ref handleWeldaVoStatus, !app.Visible || doc.ReadOnly != 0 ? IWEnumAttemptFileOperation.IW_ATTEMPT_READONLY : IWEnumAttemptFileOperation.IW_ATTEMPT_EDIT, out addinFileReplaced, out newAddinFile, out activeFileClosed);
			if (handleWeldaVoStatus == IWCommandExecuteStatus.FileClosed)
			{
				// User has renamed the file based on our advice, we will need to close it here
				// and will open the true one later on
				Document replacedDoc = addinFileReplaced?.Object as Document;
				// This only happens when the replacement has a different name (case ignored).
				// Otherwise the open drawing is the correct one.
				if (replacedDoc != null && String.Compare(docOldFullName, replacedDoc.FullName, StringComparison.OrdinalIgnoreCase) != 0)
				{
					IWCommandExecuteStatus tmp = IWCommandExecuteStatus.None;
					bool cancel = false;

					if (_wsCmdMgr.HandleFileClose(doc, docOldFullName, replacedDoc.FullName, ref cancel, ref tmp, false, false))
					{
						// Bug 39382 - Visio close does not properly notify us.
						// So we will always fire the event
						if (tmp != IWCommandExecuteStatus.Cancelled)
						{
							// The order matters: the file is marked as closed, its cache is
							// dropped, plug-ins are told, then the file closes and its misplaced
							// Recent entry is deleted.
							activeFileClosed = true;
							_wsCmdMgr.RemoveCachedFile(addinFile);
							OnOfficeFileClose?.Invoke(this, new OfficeDocumentCallbackEventArgs(doc, docOldFullName));
							_wsCmdMgr.OfficeApplication.CloseFile(docOldFullName);
							_wsCmdMgr.DeleteMisplacedFileInRecent(docOldFullName, (addinFileReplaced.Object as Document).FullName);
						}
					}
				}
			}

			// A replacement, if there is one, is reported as opened. Null is allowed.
			RaiseOfficeFileOpenEvent(addinFileReplaced);
		}

        void OnSmartDocumentOpen(Document doc, out bool activeFileClosed)
		{
			activeFileClosed = false;

			if (!ShouldIgnoreSmartDocument(doc.FullName))
			{
				var status = IWCommandExecuteStatus.None;
				var addinFile = _wsCmdMgr.GetOrAddWAddinFile(doc, doc.FullName);

                IWAddinFile replacedAddinFile;
                _wsCmdMgr.HandleOpenedSmartDocument(addinFile, ref status, out replacedAddinFile);
				if (status == IWCommandExecuteStatus.FileClosed &&
					replacedAddinFile != null)
				{
					//Close opened document
					activeFileClosed = true;
					BackgroundCloseDocument(doc);
				}
			}
		}

		/// <summary>
		/// A blank name counts as ignored, so no smart-document handling runs for it.
		/// </summary>
		bool ShouldIgnoreSmartDocument(string fileName)
		{
            Log.TraceEnter();
			if (string.IsNullOrWhiteSpace(fileName))
			{
                Log.TraceExit("empty file name");
				return true;
			}

			bool rslt = false;

			// Entries are compared in lower case, so names must be added to _sdIgnore in lower
			// case.
			if (_sdIgnore != null && _sdIgnore.Contains(fileName.ToLowerInvariant()))
			{
				rslt = true;
			}

            Log.TraceExit($"return: {rslt}");
			return rslt;
		}

		void RemoveFromIgnoredSmartDocumentList(string fileName)
		{
            Log.TraceEnter();
            if (string.IsNullOrWhiteSpace(fileName))
			{
                Log.TraceExit("empty file name");
                return;
			}

			if (_sdIgnore != null)
            {
                _sdIgnore.Remove(fileName.ToLowerInvariant());
			}
            Log.TraceExit();
        }

        /// <summary>
        /// A document cannot be closed while its own open event is being handled, so the close
        /// waits for a timer tick 100 ms later. The timer and queue are created on first use, and
        /// an object already queued is not added twice.
        /// </summary>
        void BackgroundCloseDocument(object o)
		{
            if (_sdTimer == null)
            {
                _sdTimer = new System.Windows.Forms.Timer();
                _sdTimer.Interval = 100;
                _sdTimer.Tick += _sdTimer_Tick;
            }

            if (_sdClose == null)
            {
                _sdClose = new Queue<object>();
            }
			if (!_sdClose.Contains(o))
			{
				_sdClose.Enqueue(o);
			}
			_sdTimer.Start();
		}

		void _sdTimer_Tick(object sender, EventArgs e)
		{
            Log.TraceEnter();
            _sdTimer.Stop();

            // The try sits inside the loop, so one document that fails to close does not stop the
            // rest of the queue. Dequeue runs before Close, so a failed item is dropped, not
            // retried.
            while (_sdClose.Count > 0)
            {
                try
                {
                    object d = _sdClose.Dequeue();
                    // Items that are not Visio documents are dequeued and skipped.
                    if (d is Document)
					{
                        (d as Document)?.Close();
					}
                }
                catch (Exception ex)
                {
                    WProdCloudLog.PublishException(ExceptionType.Critical, ex,
                        "_sdTimer_Tick");
                }
            }
            Log.TraceExit();
        }

		bool ShouldHandleFileOnClose(Document doc, out IWAddinFile wAddinFile)
		{
			Log.TraceEnter();

			bool rslt = false;
			wAddinFile = null;

			try
			{
				// A drawing with no path and no changes is new and untouched, so there is nothing
				// to file.
				if (doc == null || (string.IsNullOrEmpty(doc.Path) && doc.Saved))
				{
					Log.TraceExit("will not handle file " + doc?.FullName +
						" on close.");
					return rslt;
				}

				if (string.IsNullOrEmpty(doc.Path) &&
						_wsCmdMgr.IsPassiveMode())
				{
					Log.TraceExit("will not handle file new project in passive mode.");
					return rslt;
				}

				if (IsEmbeddedOrHidden(doc) && !_officeFileVisibleCache.ShouldHandleFile(doc, _visThisAddin.VisApplication))
				{
					Log.TraceExit();
					return rslt;
				}

				if (UrlUtil.IsValidURL(doc.FullName, true))
				{
					Log.TraceExit("will not handle web file " + doc.FullName + ".");
					return rslt;
				}

				_wsCmdMgr.RemoveCachedFile(doc.FullName);
				wAddinFile = _wsCmdMgr.GetOrAddWAddinFile(doc, doc.FullName);

				// Drive files are not handled on close, and their cached entry is released.
				if (wAddinFile.FileType == EnumFileType.Temporary)
				{
					_wsCmdMgr.RemoveCachedFile(wAddinFile);
					wAddinFile = null;
					Log.TraceExit("Will not handle drive file '" + doc.FullName + "'");
					return rslt;
				}
			}
			catch (Exception ex)
			{
				WProdCloudLog.PublishException(ExceptionType.Critical, ex,
					"ShouldHandleFileOnClose");
			}

			// This block also runs when the checks above threw. The file is handled if it has a
			// DMS profile or has unsaved changes.
			try
			{
				wAddinFile = _wsCmdMgr.GetOrAddWAddinFile(doc, doc.FullName);
				//if file declared or file has not been saved
				//bug 73233- While handlocal, unsaved file is not declared as we as switch fn'lity will do it later
				rslt = (wAddinFile?.WDocument != null ||
						!doc.Saved);

				// After closing the file, we should update the monitor stream information. Since we will lose
				// the file path of the file.
				if (doc.Saved && wAddinFile?.FileType != EnumFileType.Temporary)
				{
					_wsCmdMgr.UpdateLinkStreamInfo(wAddinFile);
				}
			}
			catch (Exception ex)
			{
				WProdCloudLog.PublishException(ExceptionType.Critical, ex);
			}

			Log.TraceExit("return : " + rslt + " for file: " + doc.FullName);

			return rslt;
		}

        protected virtual bool ActiveModeFileCloseHelper(ref bool CanDocClose, ref bool IsDocSaved,
			ref Document Doc, ref bool Cancel)
		{
			Log.TraceEnter();

			var lastFilePath = Doc.FullName;
			IsDocSaved = false;
			CanDocClose = false;

			bool isDocumentNew = BaseOfficeAppPatcher.IsDocumentNew(lastFilePath);

			// A new drawing with no changes needs nothing done, so the close is allowed and the
			// drawing counts as saved.
			if (isDocumentNew && Doc.Saved)
			{
				CanDocClose = true;
				IsDocSaved = true;
				Log.TraceExit($"Word::ActiveModeFileCloseHelper: document '{lastFilePath}' is new and Doc.Saved to true");
				return true;
			}

			if (isDocumentNew)
			{
				Log.Debug($"Word::ActiveModeFileCloseHelper: - Save the new document '{lastFilePath}' to weldaVo");
			}
			else
			{
				Log.Debug($"Word::ActiveModeFileCloseHelper - Document {lastFilePath} is not new - Save it if the document is dirty");
			}
			// An empty Path means the drawing was never saved, so there is no DMS document to look
			// up.
			IWDocument wdoc = Doc.Path == "" ? null :
							  _wsCmdMgr.GetWDocumentByPath(lastFilePath);
            if (wdoc != null)
            {
                IWCommandExecuteStatus closeStatus = IWCommandExecuteStatus.None;
                _wsCmdMgr.HandleFileClose(Doc, lastFilePath, ref Cancel, ref closeStatus, false, false);
            }
			// Only the new-and-unchanged case above sets both flags to true. In every other case
			// they stay false, and Cancel is set only by HandleFileClose for a file that has a DMS
			// profile.
			return true;
		}

		#region POST SAVE TIMER
		void PostSaveTimer_Tick(object sender, EventArgs e)
		{
			_postSaveTimer.Stop();

			// Removing an entry shifts the later ones down, so both j and the end bound i step
			// back. With three entries, removing the one at j = 1 makes j 0, which the loop raises
			// to 1 again, and makes i 2. This way the entry that moved into slot 1 is still
			// checked.
			for (int i = _aPostSaveDocument.Count, j = 0; j < i; j++)
			{
                string strFile = _aPostSaveDocument[j] as string;
				DoubleCheckweldaVoProfile(strFile);

				//bug15917- to close the file which was saved as local
				if (BaseOfficeAppPatcher.GetOfficeObjectByFileName(_visThisAddin.VisApplication, strFile) == null)
				{
					IWCommandExecuteStatus tmp = IWCommandExecuteStatus.None;
					bool cancel = false;
					_wsCmdMgr.HandleFileClose(null, strFile, ref cancel, ref tmp, false, false);
					_aPostSaveDocument.Remove(strFile);
					j--;
					i--;
				}
			}

			// Entries that are still open stay in the list and are checked again on the next tick,
			// until their document closes.
			if (_aPostSaveDocument.Count > 0)
			{
				_postSaveTimer.Start();
			}
		}

		void AddDocumentToPostSave(Document Doc, IWDocument wDoc)
		{
			if (Doc == null || Doc.ReadOnly != 0)
			{
				// if document is read only, skip
				return;
			}

			// Stopping and then starting the timer resets its countdown. Each save of an online
			// file therefore pushes the post-save check back by a full interval.
			if (_postSaveTimer.Enabled)
			{
				_postSaveTimer.Stop();
			}

			if (!_aPostSaveDocument.Contains(Doc.FullName))
			{
				_aPostSaveDocument.Add(Doc.FullName);
			}

			if (wDoc != null &&
				!_aBeforeSaveDocument.Contains(Doc.FullName))
			{
				// Hashtable.Add throws on a duplicate key, so the Contains check is needed. The
				// profile captured at the first save is kept until DoubleCheckweldaVoProfile
				// removes it.
				_aBeforeSaveDocument.Add(Doc.FullName, wDoc);
			}

			_postSaveTimer.Start();
		}

		void RemoveDocumentFromPostSave(Document doc)
		{
			if (doc == null || doc.ReadOnly != 0)
			{
				return;
			}

			_postSaveTimer.Stop();
			if (_aPostSaveDocument.Contains(doc.FullName))
			{
				_aPostSaveDocument.Remove(doc.FullName);
			}

			if (_aPostSaveDocument.Count > 0)
			{
				_postSaveTimer.Start();
			}
		}

		void DoubleCheckweldaVoProfile(string fileFullName)
		{
			if (string.IsNullOrEmpty(fileFullName))
			{
				return;
			}

			if (!_aBeforeSaveDocument.Contains(fileFullName))
			{
				return;
			}

			// The lookup uses the file name alone, because the drawing may already be closed.
			IWAddinFile addinFile = _wsCmdMgr.GetOrAddWAddinFile(null, fileFullName, false);
			if (addinFile == null)
			{
				return;
			}

			IWDocument ownerWDoc = addinFile.WDocument;

			// If yes we don't profile for some reason
			// Do it now - bug 18165
			if (ownerWDoc == null)
			{
				// A file that lost its profile during the save gets back the profile captured
				// before the save.
				ownerWDoc = _aBeforeSaveDocument[fileFullName] as IWDocument;
				if (ownerWDoc != null)
				{
					addinFile.WriteDocumentProfile(ownerWDoc);
				}
			}

			// The entry is removed whether or not the profile was written, so each save is checked
			// once.
			_aBeforeSaveDocument.Remove(fileFullName);
            (addinFile as IWAddinFileCache)?.DisposeCachedOfficeDocument();
        }
        #endregion POST SAVE TIMER

        #region UPDATE UI HELPERS
        void UpdateUITimer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes the timer fire once per Start.
            _updateUITimer.Stop();

            // can only handle ui when app is visible
            if (Globals.ThisAddIn.Application.Visible)
            {
                OnUpdateUI?.Invoke(this, new OfficeUIEventArgs(EnumUIUpdateType.All));
            }

            // _doc is set only when a save changes the file name.
            if(_doc != null)
            {
                _visThisAddin.Ribbon.UpdateCustomTaskPane(_doc);
                ComUtil.ComRelease(_doc);
                _doc = null;
            }
        }
        void SetLastActiveFile(Document doc)
        {
            try
            {
                _wsCmdMgr.LastActiveFile = doc;
                _wsCmdMgr.LastActiveFileName = doc?.FullName;
            }
            catch { }
        }

        #endregion UPDATE UI HELPERS

        #endregion Application event handling

        #region DisposePattern
        bool disposedValue = false; 

        /// <summary>
        /// Returns true for a drawing that is edited inside another container or is not visible. A
        /// null doc returns false.
        /// </summary>
        bool IsEmbeddedOrHidden(Document doc)
        {
            if (doc != null)
            {
                using (var objWOfficeDocument = WOfficeDocumentFactory.CreateOfficeDocument(doc, _visThisAddin.VisApplication))
                {
                    if (objWOfficeDocument != null)
                    {
                        if (objWOfficeDocument.IsOperatingInsideOtherContainer() || !objWOfficeDocument.IsVisible)
                        {
                            // This is an ActiveX control or embedded control (InPlace edit)
                            Log.Debug("Skip hidden file or embeded file " + doc.FullName);
                            return true;
                        }
                    }
                }
            }

            return false;
        }
        public void Dispose()
        {
            Dispose(true);
            // Dispose(true) has already cleaned up, so the finalizer is not needed.
            GC.SuppressFinalize(this);
        }
        #endregion DisposePattern

    }

    #endregion Class Definition
}
