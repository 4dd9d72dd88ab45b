namespace Com.weldaVo.WorkOfficeAddIn
{
	#region Namespaces

	using System;
	using System.Collections;
	using System.IO;
	using System.Linq;
	using System.Runtime.InteropServices;
	using Com.weldaVo.iwAddinObjects;
	using Com.weldaVo.iwCommandUtilities;
	using Com.weldaVo.IWAddinInterfaces;
	using Com.weldaVo.WorkOfficeAddIn.Patcher;
	using global::weldaVo.Common.Properties;
	using global::weldaVo.Utilities;
	using global::weldaVo.IWInterfaces;
	using global::weldaVo.iwObjects;
	using global::weldaVo.Sites;
	using global::weldaVo.Work.Integration;
	using global::weldaVo.Work.Integration.Objects;

	#endregion

	/// <summary>
	/// CommandsManager class implements the functions of all kinds of addin commands in common integration.
	/// <list type="bullet">
	/// <item>
	/// <description>IOpenFromWorkSite        : Open command from Work Site wizard.</description>
	/// <description>IDeferredLogin           : Pending login command from login wizard.</description>
	/// <description>IRemindMeCommand         : Reminder commmand from reminder wizard.</description>
	/// <description>WeldaVoWork              : weldaVo Work application command from login wizard.</description>
	/// </item>
	/// <item>
	/// <description>IoverrideCommand         : Direct edit command.</description>
	/// <description>IReleaseFile             : Release file command.</description>
	/// <description>IprocessUndoCheckout     : Undo checkout command.</description>
	/// <description>IEditDoc                 : Save and close command.</description>
	/// <description>ISaveDoc                 : Save and continue command.</description>
	/// <description>IsaveLocal               : Save local command.</description>
	/// <description>IModifyVersion           : Modify version command.</description>
	/// <description>IExit                    : Exit command </description>
	/// </item>
	/// <item>
	/// <description>IcopyUrl                 : Copy URL command.</description>
	/// <description>IsendFileUrl             : Send URL command.</description>
	/// <description>IrefreshDoc              : Refresh command.</description>
	/// <description>IreplaceDoc              : Replace command.</description>
	/// <description>IviewProp                : Properties command.</description>
	/// <description>IrelateFile              : Relate command.</description>
	/// <description>IrelateFolderFile        : Relate folder command.</description>
	/// </item>
	/// <item>
	/// <description>IopenLocation            : Open location command.</description>
	/// <description>IsaveNewWDocument        : New document command.</description>
	/// <description>Ipush                    : Push session variable command.</description>
	/// <description>IprActiveContextDocuments: Pull variables command.</description>
	/// <description>IOpenFolderRelatedFiles  : Open folder related files command.</description>
	/// <description>IAdvClips                : Advanced Clips command launch.</description>
	/// <description>IInsertClip              : Insert Clip command.</description>
	/// <description>IClipProps               : Clip Properties command.</description>
	/// <description>IRelateCopyWODoc         : Relate document copy with.</description>
	/// </item>
	/// 
    /// <item>
    /// <description>IPaneInvokeOpenFile      : Open in taskpane from omnibar.</description>
    /// </item>
    /// </list>
    /// </summary>
	public partial class CommandsManager : StandardOleMarshalObject, IDisposable, IWAddinCommon, IWTaskPanelActionHandler
    {
		#region IWAddinCommon

		/// <summary>
		/// Open files from worksite.
		/// </summary>
		/// <param name="contextItems">Information to let integrated app know what files to open.</param>
		/// <param name="fileID">FileId.</param>
		/// <param name="uiVisible">User interface is visible.</param>
		/// <param name="enumOpenType">File open type.</param>
		/// <param name="Cancel">Has the command been cancelled.</param>
		/// <returns>IWAddinFiles object.</returns>
		public IWAddinFiles OpenFromWorkSite(IWContextItems contextItems, string fileID, bool uiVisible, ref IWEnumAttemptFileOperation enumOpenType, ref bool Cancel)
		{
			IWAddinFiles filesToOpen = null;
			object tagForOp = null;
			bool cancelDefault = false;
			// Caller items are merged into the shared collection first, so the open command sees
			// them, and they are copied back at the end.
			ContextItems?.Append(contextItems);
			if (!string.IsNullOrEmpty(fileID))
			{
				// A value of 1 means the path exists locally. The path is then resolved to a
				// repository document, and any other id is passed on as a raw string.
				if (FileUtil.FileExists(fileID) == 1)
				{
					IWDocument wd = GetWDocumentFromObject(null, fileID, true);
					if (wd != null)
					{
						ContextItems.Add("weldaVo.SelectedWObject", wd);
					}
				}
				else
				{
					ContextItems.Add("weldaVo.SelectedWObject", fileID);
				}
			}

			// Edit is the default, so only other operations are sent as a command list entry in
			// the form "Name@Value", built from the enum name and its integer value.
			if (enumOpenType != IWEnumAttemptFileOperation.IW_ATTEMPT_EDIT)
			{
				ArrayList commandList = new ArrayList { $"{enumOpenType.ToString()}@{(int)enumOpenType}" };
				ContextItems.Add("weldaVo.CommandList", commandList);
			}

			OpenFromWorkSite(null, uiVisible, ref filesToOpen, ref enumOpenType, ref tagForOp, ref Cancel, ref cancelDefault);
			// The selection is removed so that later commands sharing this collection do not act
			// on this document again.
			ContextItems.RemoveByName("weldaVo.SelectedWObject");

			// Items the command added are copied back into the caller's collection so the caller
			// can read them.
			contextItems?.Append(ContextItems);
			return filesToOpen;
		}

		/// <summary>
		/// Open files in the worksite with or without UI.
		/// </summary>
		/// <param name="wsOpenFiles">The IWAddinOpenFiles object.</param>
		/// <param name="uiVisible">Is the UI dispayed.</param>
		/// <param name="wFilesToOpen">The IWAddinFiles object.</param>
		/// <param name="enumOpenType">File open type.</param>
		/// <param name="tag4Op">The tag object.</param>
		/// <param name="Cancel">Has the command been cancelled.</param>
		/// <param name="CancelDefault">Has the default action been cancelled.</param>
		protected virtual void OpenFromWorkSite(IWAddinOpenFiles wsOpenFiles, bool uiVisible, ref IWAddinFiles wFilesToOpen, ref IWEnumAttemptFileOperation enumOpenType, ref object tag4Op, ref bool Cancel, ref bool CancelDefault)
		{
			Log.TraceEnter();

			wFilesToOpen = null;
			tag4Op = null;

			if (wsOpenFiles == null)
			{
				// With no command supplied, the shared open command is looked up and prepared with
				// the requested UI visibility.
				IWAddinBaseInterface3 interface2 = GetCommandByID("weldaVo.WorkSiteOpen", uiVisible) as IWAddinOpenFiles;
				SetBaseInterface(ref interface2, true);
				wsOpenFiles = interface2 as IWAddinOpenFiles;
			}

            // If running as a plug-in of a container application, do not execute anything further
            if (OfficeApplication.IsOperatingInsideOtherContainer())
			{
                Log.TraceExit();

                return;
			}

			IWEnumCallbackStatusType status = IWEnumCallbackStatusType.Continue;
			// This tells the host that its built-in open is replaced. It is reset to false only
			// when the command is disabled, which leaves the host's default open in place.
			CancelDefault = true;

			// A plain open is always treated as an edit request.
			if (enumOpenType == IWEnumAttemptFileOperation.IW_ATTEMPT_OPEN)
			{
				enumOpenType = IWEnumAttemptFileOperation.IW_ATTEMPT_EDIT;
			}
			else if (!wsOpenFiles.IsUIVisible)
			{
				wsOpenFiles.ContextItems.Add("weldaVo.SelectedCommand", enumOpenType);
			}

			object UI = null;

			try
			{
				if (!wsOpenFiles.Enabled)
				{
					CancelDefault = false;
					Log.TraceExit("File open canceled.");
					return;
				}

				// Extensions may cancel the command before it runs, through the status value.
				if (g_objWSExtensibility != null)
				{
					g_objWSExtensibility.Fire_CommandPreExecute(wsOpenFiles, ref UI, ref status);
				}

				if (status == IWEnumCallbackStatusType.Cancel)
				{
					Cancel = true;
					Log.TraceExit();
					return;
				}

				wsOpenFiles.FileOpenType = enumOpenType;
				wsOpenFiles.ExecuteFailed -= WsOpenFiles_ExecuteFailed;
				long execResult = wsOpenFiles.Execute();

				// save results in a global cache for coauthoring, which calls OpenFromWorkSite from HandleOpenedFile
				UpdateGlobalCache(wsOpenFiles);

				// A result of 1 or a cancel status both count as a user cancel. Extensions are
				// notified, and no files are returned.
				if (execResult == 1 || wsOpenFiles.CommandExecuteStatus == IWCommandExecuteStatus.Cancelled)
				{
					Cancel = true;
					if (g_objWSExtensibility != null)
					{
						g_objWSExtensibility.Fire_CommandPostOnCancel(wsOpenFiles);
					}

					Log.TraceExit();
					return;
				}

				// The command can change the operation, for example when the user picks another
				// one in the dialog, so the value is read back.
				enumOpenType = wsOpenFiles.FileOpenType;

				if (wsOpenFiles.FilesToOpen is WAddinFiles wAddinFiles && wAddinFiles.Count > 0)
				{
					if (g_objWSExtensibility != null)
					{
						g_objWSExtensibility.Fire_CommandPostExecuteSucceeded(wsOpenFiles, ref status);
					}

					// An extension can still veto the result after success. The file list then
					// stays null and nothing is opened.
					if (status != IWEnumCallbackStatusType.Cancel)
					{
						wFilesToOpen = wAddinFiles;
					}
				}
				else
				{
					// The flag is raised so the host's own open dialog is not intercepted by the
					// add-in again. The earlier value is restored afterwards rather than set to
					// false.
					bool bOldFlagEnableBeforeFileClose = this._bEnableInvokeBuildInOp;
					this._bEnableInvokeBuildInOp = true;
					BaseOfficeAppPatcher.NativeFileOpen(Application, SysWorkFolder.DocumentRoot);
					this._bEnableInvokeBuildInOp = bOldFlagEnableBeforeFileClose;
					Log.TraceExit();
					return;
				}
			}
			catch (Exception ex)
			{
				g_objWSExtensibility.Fire_CommandPostExecuteFailed(wsOpenFiles, ex, ref UI, ref status);
				WProdCloudLog.PublishException(ExceptionType.Error, ex, string.Empty);
				if (uiVisible)
				{
					string strError = string.Format(LocalizableResources.ERROR_FILEHANDLER, wsOpenFiles != null ? wsOpenFiles.Name : "wsOpenFiles");
					using (new EnableThemingInScope(true))
					{
						iwErrorBox.Show(strError, ex);
					}
				}
			}

			// A native open means the host application has already handled the files, so there is
			// nothing left to open here.
			if (Cancel || wFilesToOpen == null || wFilesToOpen.Count == 0 || enumOpenType == IWEnumAttemptFileOperation.IW_ATTEMPT_NATIVEFILEOPEN)
			{
				Log.TraceExit("File open canceled.");
				return;
			}

			// Link updates are suppressed while the files open and restored after the loop.
			OfficeApplication.DisableUpdateLinksAtOpen();

			tag4Op = enumOpenType;

			// tag4Op was just assigned, so this always equals enumOpenType.
			IWEnumAttemptFileOperation openOperation = tag4Op == null ? IWEnumAttemptFileOperation.IW_ATTEMPT_EDIT : (IWEnumAttemptFileOperation)tag4Op;

			// The opened-files list is rebuilt on each call. New documents are not recorded in it.
			_openedFiles.Clear();
			if (openOperation != IWEnumAttemptFileOperation.IW_ATTEMPT_NEW)
			{
				for (int i = 0; i < wFilesToOpen.Count; i++)
				{
					Add2OpenedFiles(wFilesToOpen.ItemByIndex(i));
				}
			}

			for (int i = 0; i < wFilesToOpen.Count; i++)
			{
				IWAddinFile wAddinFile = wFilesToOpen.ItemByIndex(i);
				if (wAddinFile == null)
				{
					// The first null entry ends the loop, and any files after it are not opened.
					break;
				}

				// The order matters. Files meant for another program are handed off first,
				// co-authored files next, and only the remaining files are opened here.
				if (!OpenInNativeApp(wAddinFile, openOperation) && !OpenCoauthored(wAddinFile))
				{
					bool cancelOpen = false;
					OpenFile(wAddinFile, openOperation, ref cancelOpen);
					if (!cancelOpen)
					{
						// The profile prompt is raised only for files that actually opened.
						RaiseCommandFiredEvent(wAddinFile.WDocument);
					}
				}
			}
			OfficeApplication.RestoreUpdateLinksAtOpen();
			Log.TraceExit();
		}

		/// <summary>
		/// Open files from worksite without UI.
		/// </summary>
		/// <param name="wDocument">The IWDocument object.</param>
		/// <returns>A boolean value indicating whether the operation is executed successfully.</returns>
		private bool OpenFromWorkSiteWithoutUI(IWDocument wDocument)
		{
			if (wDocument == null)
			{
				return false;
			}

			if (!(GetCommandByID("weldaVo.WorkSiteOpen", false) is IWAddinOpenFiles wAddinOpenFiles))
			{
				Log.Error("Can't find IWAddinOpenFiles command.");
				return false;
			}

			wAddinOpenFiles.ApplicationName = this.ApplicationName;
			if (wAddinOpenFiles.ContextItems == null)
			{
				wAddinOpenFiles.ContextItems = this.ContextItems;
			}

			IWAddinFiles wFilesToOpen = new WAddinFiles();

			// By default, new open an editable document
			IWEnumAttemptFileOperation enumOpenType = IWEnumAttemptFileOperation.IW_ATTEMPT_EDIT;

			wAddinOpenFiles.ContextItems.Add("weldaVo.SelectedWObject", wDocument);

			// This is a silent open, so version prompts are suppressed.
			wAddinOpenFiles.ContextItems.Add("weldaVo.NoVersionPrompts", true);

			object tagForOp = null;
			bool cancelOpen = false;
			bool cancelDefault = false;
			OpenFromWorkSite(wAddinOpenFiles, false, ref wFilesToOpen, ref enumOpenType, ref tagForOp, ref cancelOpen, ref cancelDefault);

			// This is true unless the open was cancelled, even when no file was produced.
			return !cancelOpen;
		}

		/// <summary>
		/// Download and open a profiled file.
		/// Called by .Net code.
		/// </summary>
		/// <param name="wDoc">The given IWDocument object.</param>
		/// <param name="op">The attempt file operation type.</param>
		/// <returns>True if it was able to open the profiled file given.</returns>
		public bool DownloadAndReopen(IWDocument wDoc, IWEnumAttemptFileOperation op)
		{
			Log.TraceEnter();

			if (wDoc == null)
			{
				Log.TraceExit("Missing wDoc");
				return false;
			}

			// A plain open is treated as an edit, the same as in OpenFromWorkSite.
			if (op == IWEnumAttemptFileOperation.IW_ATTEMPT_OPEN)
			{
				op = IWEnumAttemptFileOperation.IW_ATTEMPT_EDIT;
			}

			IWAddinBaseInterface3 interface2 = GetCommandByID("weldaVo.WorkSiteOpen");
			SetBaseInterface(ref interface2, true);

			IWAddinOpenFiles wAddinOpenFiles = interface2 as IWAddinOpenFiles;
			if (wAddinOpenFiles == null)
			{
				Log.Error("Can't find IWAddinOpenFiles command.");
				Log.TraceExit();
				return false;
			}

			wAddinOpenFiles.IsUIVisible = false;
			// The local path is cleared before the document is passed to the command as the
			// selected document.
			wDoc.FilePath = string.Empty;

			WObjects wObjects = new WObjects();
			wObjects.AddItem(wDoc);

			wAddinOpenFiles.ContextItems.Add("weldaVo.Open.SelectedDocuments", wObjects);
			IWAddinFiles wFilesToOpen = null;
			bool cancelOpen = false;
			bool cancelDefault = false;
			object tagForOp = null;
			OpenFromWorkSite(wAddinOpenFiles, true, ref wFilesToOpen, ref op, ref tagForOp, ref cancelOpen, ref cancelDefault);

			// Only the first file gets its window caption updated.
			if (wFilesToOpen != null && wFilesToOpen.Count > 0)
			{
				IWAddinFile wAddinFile = wFilesToOpen.ItemByIndex(0);
				UpdateWindowCaption(wAddinFile.Object, wAddinFile.FullName, wDoc);
				Log.TraceExit();
				return true;
			}

			Log.TraceExit();
			return false;
		}

		/// <summary>
		/// Will be fired by the WsOpenFiles command if running asynchronously fails
		/// </summary>
		/// <param name="sender">Sender of the event</param>
		/// <param name="e">Arguments</param>
		private void WsOpenFiles_ExecuteFailed(object sender, WCommandExceptionCallbackEventArgs e)
		{
			Exception ex = e.Error;
			object UI = e.UI;
			var status = e.CommandCallbackStatus;
			// This forwards asynchronous failures to extensions in the same way as synchronous
			// ones.
			g_objWSExtensibility.Fire_CommandPostExecuteFailed(sender as IWCommand, ex, ref UI, ref status);
		}
		#endregion

		/// <summary>
		/// Open this one WAddinFile.
		/// </summary>
		/// <param name="wFilesToOpen">File.</param>
		/// <param name="openType">Open type.</param>
		/// <param name="cancelOpen"> flag indicating whether the open action got cancelled</param>
		/// <returns>True or false.</returns>
		private bool OpenFile(IWAddinFile wFilesToOpen, IWEnumAttemptFileOperation openType, ref bool cancelOpen)
		{
			if (wFilesToOpen == null)
			{
				return false;
			}

			string fileName = wFilesToOpen.FullName;

			cancelOpen = false;
			// Extensions can cancel each file before it opens.
			g_objWSExtensibility.Fire_DocumentBeforeOpen(fileName, g_objWSExtensibility.Options as WOptions, ContextItems, ref cancelOpen);

			if (cancelOpen)
			{
				return false;
			}

			object officeDocumentObj = BaseOfficeAppPatcher.GetOfficeObjectByFileName(Application, fileName);
			IWOfficeDocument wOfficeDocument;
			if (officeDocumentObj != null)
			{
				wOfficeDocument = WOfficeDocumentFactory.CreateOfficeDocument(officeDocumentObj, Application);
				if (wOfficeDocument != null)
				{
					// A document already shown in the program is not opened again. This is
					// reported as a cancel, so the caller skips the profile prompt.
					if (wOfficeDocument.IsVisible)
					{
						cancelOpen = true;
						return false;
					}

					// A hidden instance holding the same file is closed so the file can be
					// reopened.
					wOfficeDocument.Close(true);
				}
			}

			// The read-only state is recorded per full path before opening.
			CloudReadOnlyMap[fileName] = openType == IWEnumAttemptFileOperation.IW_ATTEMPT_READONLY;
			int openDocResult = BaseOfficeAppPatcher.OpenDocument(Application, fileName, openType, ref cancelOpen);
			// On cancel or a result of -1, the file the command prepared is released again.
			if (cancelOpen || openDocResult == -1)
			{
				IWCommandExecuteStatus execStatus = IWCommandExecuteStatus.None;
				this._fileReleaseManager.ReleaseExistingFile(wFilesToOpen, wFilesToOpen.FullName, ref cancelOpen, ref execStatus, false);
				return false;
			}

			if (openDocResult != -1)
			{
				UpdateWindowCaption(wFilesToOpen.Object, fileName);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Open in coauthoring mode.
		/// </summary>
		/// <param name="addinFile">The given addin file.</param>
		/// <returns>A boolean value indicating whether the coauthored file is being opened.</returns>
		private bool OpenCoauthored(IWAddinFile addinFile)
		{
			// Only co-authored documents are handled here. A false result lets the caller fall
			// back to a normal open.
			if (!WCoauthoredDocument.IsCoauthoredDocument(addinFile.FullName))
			{
				return false;
			}

			IWAddinBaseInterface3 coauthorOpen = GetCommandByID("weldaVo.CoauthorOpen");
			SetBaseInterface(ref coauthorOpen, true);

			var coauthOpen = coauthorOpen as IWAddinFileHandler;
			coauthOpen.ActiveFile = addinFile;
			coauthOpen.Execute();

			// save results in a global cache for coauthoring, which calls OpenFromWorkSite from HandleOpenedFile
			UpdateGlobalCache(coauthOpen);

			return true;
		}

		/// <summary>
		/// Open in native app..
		/// <para>Only for IWLNRLs, if the cabin config file has distinguished the file type as iwcommand.exe's file, but weldaVo client is in the disconnect network and the file is locked by others, we should pop up a message box with Open in Native app button.</para>
		/// </summary>
		/// <param name="addinFile">The given addin file.</param>
		/// <param name="openType">Operation type.</param>
		/// <returns>A boolean value indicating whether opening in native app.</returns>
		private bool OpenInNativeApp(IWAddinFile addinFile, IWEnumAttemptFileOperation openType)
		{
			bool fileTypeSupported = false;
			// No handoff happens when the file is neither a repository document nor an Ngc file,
			// or when this program supports the extension.
			if ((addinFile.WDocument == null && !NgcUtility.IsNgcFile(addinFile.FullName, out _)) || FileUtil.IsFileTypeSupported(this._APPLICATION_NAME, Path.GetExtension(addinFile.FullName), ref fileTypeSupported))
			{
				return false;
			}

			return this._miscUtils.IWLNRLOpenFile(addinFile, openType);
		}

		/// <summary>
		/// The OfficeWorkDocument object is considered the bridge between the add-in framework and the Work Extension application integration frameworks
		/// This method is used to retrieve that object from the given WAddinFile object.
		/// </summary>
		/// <param name="oFile">The given WAddinFile object.</param>
		/// <returns>Office dcoument.</returns>
		protected IWOfficeDocument GetOfficeDocFromAddInFile(IWAddinFile oFile)
		{
			// This returns null when the file is not an IWAddinFileCache or has no cached
			// document.
			return (oFile as IWAddinFileCache)?.CachedOfficeDocument;
		}

		/// <summary>
		/// Update footer in document open.
		/// </summary>
		/// <param name="objDocumentBeingOpened">The document being opened.</param>
		protected void UpdateFooterOnOpen(IWAddinFile objDocumentBeingOpened)
		{
			// Footer updates on open are on unless the "footer/UpdateOnOpen" option is false.
			if (!WOptionsManager.GetOptionValueAsBoolean(WServerMgr.Instance.Options, "footer", "UpdateOnOpen", true) || objDocumentBeingOpened == null)
			{
				return;
			}

			IWDocument wDoc = objDocumentBeingOpened.WDocument;
			if (wDoc != null)
			{
				UpdateExistingFieldsInFooter(wDoc.FilePath, objDocumentBeingOpened);
			}
			else if (objDocumentBeingOpened.NgcFile != null)
			{
				UpdateExistingFieldsInFooter(objDocumentBeingOpened.FullName, objDocumentBeingOpened);
			}
		}

		/// <summary>
		/// When something is opened in a desktop application, the desktop application will notify the Work Extension Add-in to perform actions such as overriding the application's My Recent Documents list.
		/// </summary>
		/// <param name="objDocumentBeingOpened">The document being opened.</param>
		/// <param name="execStatus">The exec status.</param>
		/// <param name="openType">Open type.</param>
		/// <param name="outFile">WAddin file to relplace with.</param>
		/// <param name="wAddinDetectConflict">Wam detect conflict.</param>
		/// <param name="activeFileClosed">Flag indicating whether the active file closed already.</param>
		/// <returns>true if the Work Extension Add-in handled the opening of the document, or false if it decided not to handle the document.</returns>
		public virtual bool HandleOpenedFile(
			IWAddinFile objDocumentBeingOpened,
			ref IWCommandExecuteStatus execStatus,
			IWEnumAttemptFileOperation openType,
			out IWAddinFile outFile,
			out IWAddinDetectConflictWithDrive wAddinDetectConflict,
			out bool activeFileClosed)
		{
			Log.TraceEnter();
			outFile = null;
			wAddinDetectConflict = null;
			activeFileClosed = false;
			if (objDocumentBeingOpened?.Object == null)
			{
				Log.TraceExit();
				return false;
			}

			string strFullPath = objDocumentBeingOpened.FullName;
			bool handleOpenedFile = this.ShouldHandleOpenedFile(objDocumentBeingOpened);
			if (!handleOpenedFile)
			{
				// Files the add-in does not take over still get their footer updated when they are
				// repository or Ngc files. Only plain files are returned as outFile.
				if (objDocumentBeingOpened.WDocument != null || objDocumentBeingOpened.NgcFile != null)
				{
					this.UpdateFooterOnOpen(objDocumentBeingOpened);

					if (objDocumentBeingOpened.FileType == EnumFileType.Online)
					{
						outFile = objDocumentBeingOpened;
					}
				}

				Log.TraceExit();
				return false;
			}

			// When a conflict with the drive is detected, the add-in does not handle the file, and
			// the conflict details go back to the caller.
			if (this.DetectConflictWithDrive(objDocumentBeingOpened, openType, out wAddinDetectConflict, out activeFileClosed))
			{
				Log.TraceExit();
				return false;
			}

			IWDocument wDoc = objDocumentBeingOpened.WDocument;
			IWAddinBaseInterface3 interface2 = this.GetCommandByID("weldaVo.WorkSiteOpen");
			this.SetBaseInterface(ref interface2, true);

			if (!(interface2 is IWAddinOpenFiles wsOpenFiles))
			{
				Log.Error("Can't find IWAddinOpenFiles command.");
				Log.TraceExit();
				return false;
			}

			// The plural selection is removed so that the single document below is the one the
			// command acts on.
			wsOpenFiles.ContextItems.RemoveByName("weldaVo.SelectedWObjects");
			wsOpenFiles.ContextItems.Add("weldaVo.SelectedWObject", wDoc);
			wsOpenFiles.IsUIVisible = false;

			// Trying to use Read-Only mode only if the document itself is currently opened in read-only mode
			// and the user has requested to open it for edit.
			if (openType == IWEnumAttemptFileOperation.IW_ATTEMPT_OPEN &&
				BaseOfficeAppPatcher.IsFileReadOnly(this.Application, strFullPath))
			{
				openType = IWEnumAttemptFileOperation.IW_ATTEMPT_READONLY;
			}

			// Regular Word 365 opens documents in read-only mode if co-authoring is desabled on the server.
			// Unlike any of other apps, Word also opens when the apps is in read-only mode, so open it in read-only mode in this case.
			if (openType == IWEnumAttemptFileOperation.IW_ATTEMPT_EDIT && objDocumentBeingOpened.ReadOnly)
			{
				openType = IWEnumAttemptFileOperation.IW_ATTEMPT_READONLY;
			}

			// This marks the request as coming from a file the program already opened, rather than
			// from a dialog.
			wsOpenFiles.ContextItems.Add("weldaVo.SelectedCommand", openType);
			wsOpenFiles.ContextItems.Add("weldaVo.IsOpenedFile", true);

			// The context item indicates whether to check out only the selected version.
			if (openType == IWEnumAttemptFileOperation.IW_ATTEMPT_EDIT || openType == IWEnumAttemptFileOperation.IW_ATTEMPT_READONLY)
			{
				var docCtx = WDocProfileManager.GetDocumentInteropContext(wDoc, true);
				if (docCtx != null && docCtx.OpenThisVersion)
				{
					Log.Debug("open selected version only");
					wsOpenFiles.ContextItems.Add("weldaVo.NoVersionPrompts", true);
				}
			}

			// A hidden application cannot show version prompts, so they are suppressed.
			if (!BaseOfficeAppPatcher.IsApplicationVisible(this.Application))
			{
				wsOpenFiles.ContextItems.Add("weldaVo.NoVersionPrompts", true);
			}

			// A result of 0 means the command succeeded. Only then is exactly one resulting file
			// processed.
			if (wsOpenFiles.Execute() == 0)
			{
				handleOpenedFile = true;
				WAddinFiles filesToOpen = wsOpenFiles.FilesToOpen as WAddinFiles;
				if (filesToOpen != null && filesToOpen.Count == 1)
				{
					IWEnumCallbackStatusType status = IWEnumCallbackStatusType.Continue;
					this.g_objWSExtensibility?.Fire_CommandPostExecuteSucceeded(wsOpenFiles, ref status);

					outFile = filesToOpen.ItemByIndex(0);
					// The paths are compared without regard to case. A different path means the
					// command produced another file than the one the program opened, and that file
					// is opened or handed off.
					if (outFile != null && string.Compare(strFullPath, outFile.FullName, StringComparison.OrdinalIgnoreCase) != 0)
					{
						Log.Debug($"There is one FilesToOpen: {outFile.FullName} : FileOp: {openType}.");

						// Check whether the opened file (from custom app) is allowed to be opened in the native app.
						if (this.OpenInNativeApp(outFile, openType))
						{
							// After a handoff to another program the context is cleaned here, and
							// false is returned because the add-in did not open the file itself.
							execStatus = wsOpenFiles.CommandExecuteStatus;
							wsOpenFiles.ContextItems.RemoveByName("weldaVo.SelectedWObject");
							wsOpenFiles.ContextItems.RemoveByName("weldaVo.SelectedWObjects");
							wsOpenFiles.ContextItems.RemoveByName("weldaVo.SelectedCommand");

							this.RaiseCommandFiredEvent(wDoc);
							UpdateGlobalCache(wsOpenFiles);
							Log.TraceExit();
							return false;
						}

						bool cancelOpen = false;
						if (this.OpenFile(outFile, openType, ref cancelOpen))
						{
							outFile.FileType = objDocumentBeingOpened.FileType;
						}
					}

					// The file type of the opened document is inherited when the command left it
					// unknown.
					if (outFile != null && outFile.FileType == EnumFileType.Unknown)
					{
						outFile.FileType = objDocumentBeingOpened.FileType;
					}

					if (outFile != null)
					{
						UpdateWindowCaption(outFile.Object, outFile.FullName, outFile.WDocument);
					}
				}
			}
			else
			{
				// On failure the caption still reflects the repository document.
				UpdateWindowCaption(null, wDoc.FilePath, wDoc);
			}

			IWDocuments filesToReopen = wsOpenFiles.FilesToReopen;
			if (filesToReopen != null)
			{
				Log.Debug($"There is one FilesToOpen: {filesToReopen.Count} : FileOp: {openType}.");
				foreach (IWDocument wDocToReopen in filesToReopen)
				{
					execStatus = IWCommandExecuteStatus.None;
					// The entry for the opened document is reused when the paths match. Otherwise
					// an entry for the other path is looked up or added.
					IWAddinFile addInFile = objDocumentBeingOpened;
					if (string.Compare(wDocToReopen.FilePath, strFullPath, StringComparison.OrdinalIgnoreCase) != 0)
					{
						addInFile = this.GetOrAddWAddinFile(null, wDocToReopen.FilePath);
					}

					// The path is advanced on each pass, so the next document is compared with the
					// one just reopened.
					strFullPath = wDocToReopen.FilePath;

					bool fileToReopenClosed = false;
					// A document is closed and reopened only when the close was handled and the
					// file was not already closed. Its path is cleared before reopening, as in
					// DownloadAndReopen.
					if (this.HandleFileClose(addInFile.Object, wDocToReopen.FilePath, ref fileToReopenClosed, ref execStatus) && !fileToReopenClosed)
					{
						this.RemoveCachedFile(addInFile);
						OfficeApplication.CloseFile(addInFile.FullName);
						wDocToReopen.FilePath = string.Empty;

						WObjects objToReopen = new WObjects();
						objToReopen.AddItem(wDocToReopen);
						wsOpenFiles.ContextItems.Add("weldaVo.Open.SelectedDocuments", objToReopen);

						// Reopen the file. 
						IWAddinFiles filesClosedAndReopened = null;
						bool cancelOpen = false;
						bool cancelDefault = false;
						object tagForOp = null;
						this.OpenFromWorkSite(wsOpenFiles, true, ref filesClosedAndReopened, ref openType, ref tagForOp, ref cancelOpen, ref cancelDefault);
					}

					// Only entries created in this loop have their cached office document
					// disposed. The caller's entry is left alone.
					if (addInFile != objDocumentBeingOpened)
					{
						(addInFile as IWAddinFileCache)?.DisposeCachedOfficeDocument();
					}
				}
			}

			// The command and its context are shared, so every item this call might have added is
			// removed before returning.
			execStatus = wsOpenFiles.CommandExecuteStatus;
			wsOpenFiles.ContextItems.RemoveByName("weldaVo.SelectedWObject");
			wsOpenFiles.ContextItems.RemoveByName("weldaVo.SelectedWObjects");
			wsOpenFiles.ContextItems.RemoveByName("weldaVo.SelectedCommand");
			wsOpenFiles.ContextItems.RemoveByName("weldaVo.IsOpenedFile");
			wsOpenFiles.ContextItems.RemoveByName("weldaVo.NoVersionPrompts");
			wsOpenFiles.ContextItems.RemoveByName("weldaVo.Open.DriveFiles");
			wsOpenFiles.ContextItems.RemoveByName("weldaVo.Open.Files2CloseAndReopen");
			wsOpenFiles.ContextItems.RemoveByName("weldaVo.LastOpenedIntegratedFile");
			wsOpenFiles.ContextItems.RemoveByName("weldaVo.Open.SelectedDocuments");

			this.UpdateFooterOnOpen(outFile);
			this.RaiseCommandFiredEvent(wDoc);
			UpdateGlobalCache(wsOpenFiles);
			Log.TraceExit();
			return handleOpenedFile;
		}

		/// <summary>
		/// Determines whether the given addin file should be handled internally as a work file.
		/// </summary>
		/// <param name="objDocumentBeingOpened">Document object.</param>
		/// <returns>True or false.</returns>
		private bool ShouldHandleOpenedFile(IWAddinFile objDocumentBeingOpened)
		{
			if (objDocumentBeingOpened == null)
			{
				return false;
			}

			if (this.OpenedFileExisted(objDocumentBeingOpened))
			{
				return false;
			}

			Log.TraceEnter();

			IWDocument wdoc = objDocumentBeingOpened.WDocument;
			if (wdoc == null)
			{
				Log.TraceExit(objDocumentBeingOpened.FullName + " is not wdocument. ");
				return false;
			}

			if (objDocumentBeingOpened.FileType != EnumFileType.Online)
			{
				Log.TraceExit($"{objDocumentBeingOpened.FullName} is in {objDocumentBeingOpened.FileType} mode. ");
				return false;
			}

			bool fileHandledRecently = IsFileHandledRecently(objDocumentBeingOpened);
			if (fileHandledRecently)
			{
				UpdateWindowCaption(null, wdoc.FilePath, wdoc);
			}

			Log.TraceExit($"ShouldHandle {objDocumentBeingOpened.FullName} returns {!fileHandledRecently}");
			return !fileHandledRecently;
		}

		/// <summary>
		/// Determine if this file is handled recently.
		/// </summary>
		/// <param name="objDocumentBeingOpened">The given object.</param>
		/// <returns>True or false.</returns>
		private static bool IsFileHandledRecently(IWAddinFile objDocumentBeingOpened)
		{
			if (objDocumentBeingOpened == null)
			{
				return false;
			}

			IWDocument wdoc = objDocumentBeingOpened.WDocument;
			if (wdoc == null)
			{
				return false;
			}

			IWDocumentInteropContext ctx = WDocProfileManager.GetDocumentInteropContext(wdoc);
			if (ctx == null)
			{
				return false;
			}

			// The profile context is removed on first use, so the check below holds for one open
			// only.
			WDocProfileManager.RemoveRequestProfileCtx(wdoc, ctx);

			// This is the number of seconds past expiry. For example, five seconds before expiry
			// gives -5, so the file still counts as handled recently. Any positive value means the
			// context has expired.
			double count = (DateTime.Now - ctx.ContextExpiry).TotalSeconds;
			Log.Debug($"Expiry time is {ctx.ContextExpiry}, and differnce before the expiry time is {count}.");

			if (count > 0)
			{
				return false;
			}

			if (objDocumentBeingOpened.Object != null)
			{
				// The existing window is brought to the front instead of the profile being
				// retrieved again.
				IWOfficeDocument officeDoc = (objDocumentBeingOpened as IWAddinFileCache).CachedOfficeDocument;
				if (officeDoc != null)
				{
					int windHandle = officeDoc.ActiveWindowHwnd;
					// A handle of zero or less means there is no window to activate.
					if (windHandle > 0)
					{
						VelveMexNativeMethods.SetForegroundWindow(new IntPtr(windHandle));
					}
				}
			}

			Log.Info($"Skip retrieving {wdoc.FilePath}'s profile again. ");
			return true;
		}

		/// <summary>
		/// Publish an event for integrated app to open profile dialog.
		/// </summary>
		/// <param name="wDocOpened">The IWDocument object.</param>
		/// <param name="cmdID">Command ID.</param>
		public void RaiseCommandFiredEvent(IWDocument wDocOpened, string cmdID = "weldaVo.EditProfile")
		{
			// The profile dialog is requested only when the document is missing required fields. A
			// null document never raises the event.
			if (wDocOpened?.MissedRequiredFields == true)
			{
				this.OnCommandFired?.Invoke(this, new CommandIDArgs(cmdID));
			}
		}
	}
}
