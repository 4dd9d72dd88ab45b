/*
 * Saves Office documents managed by the add-in, either locally through the host's native save or
 * to the document server. SavenSyncToweldaVo and HandleOnFileSave choose between the native save
 * and a server save. SaveToweldaVo runs the save command once to obtain a virtual target document,
 * SavenUploadVirtualDocument writes the Office file to that document's path, and
 * UploadVirtualFileToServer runs the same command again to upload when the server is reachable.
 * Steps pass data through the CommandsManager's context items, adding and removing them around
 * command runs, and through the conflict map that HandleFileClose reads. Close and delete
 * notifications from CommandsManager, plus a post-local-save notification, are re-raised as this
 * class's events until Dispose detaches them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Com.weldaVo.iwCommandUtilities;
using Com.weldaVo.IWAddinInterfaces;
using Com.weldaVo.WorkOfficeAddIn.Patcher;
using weldaVo.Common.Properties;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using weldaVo.Work.Tools;
using weldaVo.Work.Integration.Objects;

namespace Com.weldaVo.WorkOfficeAddIn
{
	/// <summary>
	/// One instance wraps one CommandsManager. Its save paths share that manager's context items,
	/// so a step that adds an item relies on a later step, or the same method, to remove it.
	/// </summary>
	public class FileSaveManager : IDisposable
	{
		/// <summary>
		/// Used by nearly every member for command lookup, context items, the file cache and
		/// options. The protected constructor leaves it null, which is why WOfficeApplication reads
		/// it with a null-conditional.
		/// </summary>
		private readonly CommandsManager _cmdMgr;
		/// <summary>
		/// Held by UploadVirtualFileToServer, so only one upload command run at a time goes through
		/// this instance.
		/// </summary>
		private readonly object _lock = new object();
		/// <summary>
		/// Supplies the pre-save copy of the file in SaveToweldaVo. Dispose disposes it and sets it
		/// to null.
		/// </summary>
		private PostFilesSaveManager _postFileSaveManager;
		/// <summary>
		/// Keyed by WDocument.ID. Entries exist only while SavenSyncToweldaVo runs a server save.
		/// </summary>
		private readonly Dictionary<string, IWEnumSaveDisposition> _conflictIDMap;

		/// <summary>
		/// Raised by NotifyPostLocalSave after the file has been written to the virtual document's
		/// path and before the upload command runs.
		/// </summary>
		internal event DocumentAfterSaveAsEventHandler DocumentAfterLocalSaveAs;

		/// <summary>
		/// Re-raised from CommandsManager.ManagedFileBeforeClose with this instance as sender.
		/// </summary>
		internal event DocumentBeforeCloseEventHandler DocumentBeforeClose;

		/// <summary>
		/// Re-raised from CommandsManager.ManagedDocumentDeleted, and also from NotifyFileDeleted
		/// when HandlePreSavedDocument marks a local copy for deletion.
		/// </summary>
		internal event DocumentDeletedEventHandler DocumentDeleted;

		/// <summary>
		/// Leaves the command manager, the post-save manager and the conflict map unset, for use by
		/// derived types.
		/// </summary>
		protected FileSaveManager()
		{
		}

		public FileSaveManager(CommandsManager cmdMgr)
		{
			_cmdMgr = cmdMgr;
			// The post-save manager is given this instance, so both objects refer to each other
			// until Dispose releases it.
			_postFileSaveManager = new PostFilesSaveManager(this);
			_conflictIDMap = new Dictionary<string, IWEnumSaveDisposition>();
			// Both subscriptions are removed in Dispose(true). Without that, the CommandsManager
			// would keep this instance reachable through its events.
			_cmdMgr.ManagedFileBeforeClose += CommandsManager_ManagedFileBeforeClose;
			_cmdMgr.ManagedDocumentDeleted += CommandsManager_ManagedDocumentDeleted;
		}

		private void CommandsManager_ManagedDocumentDeleted(object sender, FileDeletedEventArgs args)
		{
			// A null argument object is dropped instead of being forwarded with a null payload.
			if (args != null)
			{
				DocumentDeleted?.Invoke(this, args);
			}
		}

		private void CommandsManager_ManagedFileBeforeClose(object sender, FileBeforeCloseEventArgs args)
		{
			if (args != null)
			{
				DocumentBeforeClose?.Invoke(this, args);
			}
		}

		/// <summary>
		/// Entry point for a save-and-sync request. It returns the file only after the
		/// required-field check fails or after the UI save-and-sync command runs. It returns null
		/// when syncing is not allowed, on a cancel disposition, after a server save, after a
		/// failed native save, or on an exception. Cancel is set true when syncing is not allowed,
		/// when the disposition is iwCancel, or when required fields are empty. A server save can
		/// also set it.
		/// </summary>
		public IWAddinFile SavenSyncToweldaVo(IWAddinSavenSync wSaveFile, ref bool Cancel)
		{
			Log.TraceEnter();
			IWAddinFile result = null;
			bool isCachedFile = false;
			try
			{
				// Clears any local file name left by an earlier command, so this run does not read
				// a stale value.
				_cmdMgr.ContextItems?.RemoveByName("weldaVo.Local.FileFullName");
				if (wSaveFile == null)
				{
					// Without a caller-supplied command, the save-and-sync command is looked up by
					// its ID and bound to the manager before use.
					IWAddinBaseInterface3 cmdBase = _cmdMgr.GetCommandByID("weldaVo.WorkSiteSavenSync", true);
					_cmdMgr.SetBaseInterface(ref cmdBase);
					wSaveFile = cmdBase as IWAddinSavenSync;
				}
				// A missing command and a command that refuses server sync end the same way: the
				// host's save is cancelled and nothing is returned.
				if (wSaveFile == null || !wSaveFile.IsSyncToServerAllowed)
				{
					Cancel = true;
					Log.TraceExit();
					return null;
				}
				result = wSaveFile.ActiveFile;
				if (result == null)
				{
					// Falls back to the active Office document. isCachedFile makes the finally
					// block dispose this object, but never a file the caller supplied through
					// ActiveFile.
					_cmdMgr.GetActiveDocument4WAddinFile(_cmdMgr.WOptions, ref result, false);
					isCachedFile = true;
				}
				if (result == null || result.WDocument == null)
				{
					Log.TraceExit("missing current WDocument.");
					return null;
				}
				IWAddinBaseInterface3 cmdBase2 = wSaveFile;
				// SetBaseInterface takes the reference by ref and may replace it, so the command
				// is cast again afterwards and checked for null.
				_cmdMgr.SetBaseInterface(ref cmdBase2);
				wSaveFile = cmdBase2 as IWAddinSavenSync;
				if (wSaveFile == null)
				{
					Log.TraceExit("IWAddinSavenSync cannot be loaded.");
					return null;
				}
				// When the "weldaVo.UnitTest" context item exists, the || short-circuits and the
				// native SavingDocument step is skipped. Otherwise the native save must return
				// true for syncing to continue.
				if (_cmdMgr.ContextItems?.ObjectByName("weldaVo.UnitTest") != null || SavingDocument(result, ref Cancel))
				{
					cmdBase2.IntegratedApplication = (IWIntegratedApplication)WOfficeApplication;
					wSaveFile.ActiveFile = result;
					// The disposition picks the branch. iwCancel cancels the host save,
					// iwSaveWithoutCheckingIn continues below with the UI sync command, and every
					// other value goes through SaveToweldaVo with the UI shown.
					IWEnumSaveDisposition saveDisposType = wSaveFile.GetSaveDisposition();
					if (saveDisposType == IWEnumSaveDisposition.iwCancel)
					{
						Cancel = true;
						Log.TraceExit();
						return null;
					}
					if (saveDisposType != IWEnumSaveDisposition.iwSaveWithoutCheckingIn)
					{
						bool CancelDefault = false;
						// The map entry exists only for the duration of SaveToweldaVo. While it is
						// there, HandleFileClose unlocks this document instead of closing it
						// normally. SaveToweldaVo catches its own exceptions, so the entry is
						// removed after it returns.
						Add2ConflictMap(result);
						// CancelDefault is a throwaway local here, so only Cancel reaches the
						// caller from the server save.
						SaveToweldaVo(result, null, saveDisposType, true, null, null, ref CancelDefault, ref Cancel);
						RemoveFromConflictMap(result);
						Log.TraceExit();
						return null;
					}
					// Link stream data and the link content type are refreshed before the
					// required-field check, so the sync command sees current link data.
					UpdateLinkStreamInfo(result);
					_cmdMgr.UpdateLinkContentType(result?.WDocument, result?.Object, result?.FullName);
					// Collects the labels of required profile fields whose value is null or prints
					// as empty, joined by ", ". For example, two empty fields give "Label1,
					// Label2". The attribute name with "imProfile" removed is passed as both
					// arguments of GetLabelByID.
					if (result.WDocument.MissedRequiredFields)
					{
						IWWeldaVoServer server = result.WDocument.Server;
						StringBuilder stringBuilder = new StringBuilder();
						foreach (WSProfileAttributeID requiredField in result.WDocument.RequiredFields)
						{
							object attributeValueByID = result.WDocument.GetAttributeValueByID(requiredField);
							if (attributeValueByID == null || string.IsNullOrEmpty(attributeValueByID.ToString()))
							{
								if (stringBuilder.Length > 0)
								{
									stringBuilder.Append(", ");
								}
								stringBuilder.Append(server.Captions.GetLabelByID(requiredField.ToString().Replace("imProfile", ""), requiredField.ToString().Replace("imProfile", "")));
							}
						}
						// The message and the profile-edit command are raised only if at least one
						// label was collected, but Cancel is set and the file returned either way
						// once MissedRequiredFields is true.
						if (stringBuilder.Length > 0)
						{
							iwMessageBox.Show(string.Format(LocalizableResources.MISSING_REQUIRED_FIELDS, stringBuilder), LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
							_cmdMgr.RaiseCommandFiredEvent(result.WDocument, "weldaVo.EditProfile");
						}
						Cancel = true;
						Log.TraceExit();
						return result;
					}
					// Runs the command with its UI. SyncToweldaVo runs the same command with the
					// UI hidden.
					wSaveFile.IsUIVisible = true;
					wSaveFile.ActiveFile = result;
					// Runs with UI. SyncToweldaVo runs the same command silently.
					long returnCode = wSaveFile.Execute();
					// The global cache is updated from the command after it runs, whatever its
					// return code.
					_cmdMgr.UpdateGlobalCache(wSaveFile);
					Log.TraceExit($"wSaveFile return : {returnCode}");
					return result;
				}
				else
				{
					Log.Error(string.Format("Unable to save the file {0} locally", result.FullName));
					Log.TraceExit();
					return null;
				}
			}
			catch (Exception ex)
			{
				// Exceptions are published to the cloud log and shown in a themed error box, and
				// the method then returns null after the finally block.
				WProdCloudLog.PublishException(ExceptionType.Error, ex);
				string message = string.Format(LocalizableResources.ERROR_FILEHANDLER, wSaveFile.Name);
				using (new EnableThemingInScope(enable: true))
				{
					iwErrorBox.Show(message, ex);
				}
			}
			finally
			{
				// Only the file taken from the active document is disposed here. A file that came
				// from the command's ActiveFile belongs to the caller.
				if (isCachedFile)
				{
					(result as IWAddinFileCache)?.Dispose();
				}
			}
			Log.TraceExit();
			return null;
		}

		/// <summary>
		/// Runs the save-and-sync command with the UI hidden for one file, or for the active
		/// document when the file is null. It returns true only when Execute returns 0. It returns
		/// false when there is no document, when required fields are missing, or on an exception.
		/// </summary>
		public virtual bool SyncToweldaVo(IWAddinFile wCurrentFile)
		{
			Log.TraceEnter();
			bool isCachedFile = false;
			try
			{
				if (wCurrentFile == null)
				{
					_cmdMgr.GetActiveDocument4WAddinFile(_cmdMgr.WOptions, ref wCurrentFile, false);
					isCachedFile = true;
				}
				if (wCurrentFile == null || wCurrentFile.WDocument == null)
				{
					Log.TraceExit();
					return false;
				}
				// Unlike SavenSyncToweldaVo, the command is always looked up here; no
				// caller-supplied command is accepted.
				IWAddinBaseInterface3 cmdBase = _cmdMgr.GetCommandByID("weldaVo.WorkSiteSavenSync", false);
				_cmdMgr.SetBaseInterface(ref cmdBase);
				IWAddinSavenSync savenSync = cmdBase as IWAddinSavenSync;
				// Same required-field check as in SavenSyncToweldaVo. A failure returns false
				// without running the command.
				if (wCurrentFile.WDocument.MissedRequiredFields)
				{
					IWWeldaVoServer server = wCurrentFile.WDocument.Server;
					StringBuilder stringBuilder = new StringBuilder();
					foreach (WSProfileAttributeID requiredField in wCurrentFile.WDocument.RequiredFields)
					{
						object attributeValueByID = wCurrentFile.WDocument.GetAttributeValueByID(requiredField);
						if (attributeValueByID == null || string.IsNullOrEmpty(attributeValueByID.ToString()))
						{
							if (stringBuilder.Length > 0)
							{
								stringBuilder.Append(", ");
							}
							stringBuilder.Append(server.Captions.GetLabelByID(requiredField.ToString().Replace("imProfile", ""), requiredField.ToString().Replace("imProfile", "")));
						}
					}
					if (stringBuilder.Length > 0)
					{
						iwMessageBox.Show(string.Format(LocalizableResources.MISSING_REQUIRED_FIELDS, stringBuilder), LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
						_cmdMgr.RaiseCommandFiredEvent(wCurrentFile.WDocument, "weldaVo.EditProfile");
					}
					Log.TraceExit();
					return false;
				}
				// Runs the command with the UI hidden and treats only a return code of 0 as
				// success.
				savenSync.IsUIVisible = false;
				savenSync.ActiveFile = wCurrentFile;
				long returnCode = savenSync.Execute();
				_cmdMgr.UpdateGlobalCache(savenSync);
				Log.TraceExit($"wSaveFile return : {returnCode}");
				return returnCode == 0;
			}
			catch (Exception ex)
			{
				WProdCloudLog.PublishException(ExceptionType.Error, ex);
				string message = string.Format(LocalizableResources.ERROR_FILEHANDLER, wCurrentFile.Name);
				using (new EnableThemingInScope(enable: true))
				{
					iwErrorBox.Show(message, ex);
				}
			}
			finally
			{
				// Disposes only the file resolved from the active document, and only if one was
				// found.
				if (isCachedFile && wCurrentFile != null)
				{
					(wCurrentFile as IWAddinFileCache).Dispose();
				}
			}
			Log.TraceExit();
			return false;
		}

		/// <summary>
		/// Handles the host's Save. It returns the "common/FileSave" option value when the file is
		/// saved natively, and an empty string otherwise. cancel and returnedWDoc start cleared.
		/// After the null check, cancelDefault is set true and is cleared only on the native path
		/// when the option is empty. returnedWDoc is set only when a server save runs.
		/// </summary>
		public string HandleOnFileSave(IWAddinFile wsFile, bool uiVisible, ref bool cancel, ref bool cancelDefault, out IWDocument returnedWDoc)
		{
			Log.TraceEnter();
			cancel = false;
			returnedWDoc = null;
			if (wsFile == null)
			{
				Log.TraceExit("file is null");
				return string.Empty;
			}
			cancelDefault = true;
			IWDocument wDocument = wsFile?.WDocument;
			// A declared document that is checked out by this user on this device is saved to the
			// server as a new version of itself, without calling the native save first.
			if (wDocument != null && wDocument.Is_Declared && wDocument.IsCheckedOut && wDocument.IsDocumentCheckedOutByMeAtThisDevice)
			{
				returnedWDoc = SaveToweldaVo(wsFile, null, IWEnumSaveDisposition.iwSaveAsNewVersion, uiVisible, null, null, ref cancelDefault, ref cancel);
				Log.TraceExit();
				return string.Empty;
			}
			// The format check runs first, but SavingDocument in the condition below still runs
			// even when the format has changed. A changed format then falls through to the server
			// save.
			bool formatChanged = BaseOfficeAppPatcher.HasFormatChanged(_cmdMgr.Application, wsFile);
			if (SavingDocument(wsFile, ref cancel) && !formatChanged)
			{
				// An empty option value means a plain local save, so cancelDefault is cleared. A
				// non-empty value is returned for the caller to act on, and cancelDefault stays
				// true.
				string optionValue = WOptionsManager.GetOptionValue(_cmdMgr.WOptions, "common", "FileSave", "");
				if (string.IsNullOrEmpty(optionValue))
				{
					cancelDefault = false;
					Log.Debug("The file will be saved locally");
				}
				Log.TraceExit(optionValue ?? "");
				return optionValue;
			}
			// The server save is attempted only when the native save step did not set cancel.
			if (!cancel)
			{
				// A null file makes SaveToweldaVo use, and then dispose, the active document.
				returnedWDoc = SaveToweldaVo(null, null, IWEnumSaveDisposition.iwSaveAsNewVersionWithCheckin, uiVisible, null, null, ref cancelDefault, ref cancel);
			}
			Log.TraceExit();
			return string.Empty;
		}

		/// <summary>
		/// Saves one Office file to the server. The first run of the command yields a virtual
		/// target document, then the file is saved locally to that document's path and uploaded. It
		/// returns the uploaded document, or null on refusal, cancel, a file mismatch or an error.
		/// A null wCurrentFile means the active document, which is disposed in the finally block.
		/// </summary>
		internal IWDocument SaveToweldaVo(IWAddinFile wCurrentFile, IWAddinSaveDocument wSave2Server, IWEnumSaveDisposition saveDispType, bool isUIVisible, string destinationFolderID, IExportAsFixedFormatParams exportAsFixedFormatParameters, ref bool CancelDefault, ref bool Cancel)
		{
			Log.TraceEnter();
			IWDocument result = null;
			bool isActiveFile = false;
			try
			{
				// IsSavedAllowed may create the save command and hand it back through
				// wSave2Server. Every later step uses that resolved command.
				if (!IsSavedAllowed(ref wSave2Server, isUIVisible, destinationFolderID))
				{
					Cancel = true;
					// "weldaVo.SelectedWObject" is removed on every exit so the next save does not
					// pick up a stale selection.
					_cmdMgr.ContextItems.RemoveByName("weldaVo.SelectedWObject");
					Log.TraceExit("Save to weldaVo Canceled.");
					return null;
				}
				if (wCurrentFile == null)
				{
					// Recorded before CloneTobeSavedFile, because that call may fill wCurrentFile
					// through ref and the null test would then no longer show where the file came
					// from.
					isActiveFile = true;
				}
				// preSaveFile is the file object passed on as the pre-save state to
				// NotifyPostLocalSave, the fixed-format relate step and HandlePreSavedDocument.
				IWAddinFile preSaveFile = _postFileSaveManager.CloneTobeSavedFile(ref wCurrentFile);
				if (wCurrentFile == null || preSaveFile == null)
				{
					_cmdMgr.ContextItems.RemoveByName("weldaVo.SelectedWObject");
					Log.TraceExit("Unable to get active file.");
					return null;
				}
				// Drops this file's cache entry before the command runs, so later lookups build a
				// fresh entry.
				_cmdMgr.RemoveCachedFile(wCurrentFile);
				Cancel = false;
				IWEnumCallbackStatusType cmdOpCallback = IWEnumCallbackStatusType.Continue;
				// Extensions may cancel through the callback status. That cancels the save but
				// clears CancelDefault, unlike a user cancel further down, which sets it.
				_cmdMgr.GetAddinCommandExtensibility()?.Fire_DocumentBeforeSaveAsOptions(wCurrentFile.Object, _cmdMgr.WOptions, _cmdMgr.ContextItems, ref cmdOpCallback);
				if (cmdOpCallback == IWEnumCallbackStatusType.Cancel)
				{
					Cancel = true;
					CancelDefault = false;
					Log.Debug("cmdOpCallback == IWEnumCallbackStatusType.Cancel by DocumentBeforeSaveAsOptions event.");
					_cmdMgr.ContextItems.RemoveByName("weldaVo.SelectedWObject");
					Log.TraceExit();
					return null;
				}
				// First command run. Its return code is tested against 1 below, together with the
				// command's Cancelled status.
				long virtualDocumentPreSave = GetVirtualDocumentPreSave(wSave2Server, wCurrentFile, saveDispType);
				string activeFileName = wSave2Server.ActiveFile?.FullName;
				// Guard: after the command runs, its active file must still be this file, compared
				// by full name ignoring case. For example, "C:\A.docx" and "c:\a.DOCX" match. Any
				// other name stops the save with a retry message.
				if (string.Compare(activeFileName, wCurrentFile.FullName, StringComparison.OrdinalIgnoreCase) != 0)
				{
					Cancel = true;
					iwMessageBox.Show("The app ran into an unexpected state. Please retry", LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					Log.TraceExit();
					return null;
				}
				// Both cancel flags are set true here, and the global cache is still updated from
				// the cancelled command.
				if (virtualDocumentPreSave == 1L || ((IWCommand)wSave2Server).CommandExecuteStatus == IWCommandExecuteStatus.Cancelled)
				{
					Cancel = true;
					CancelDefault = true;
					Log.Debug("SaveToweldaVo: wSave2Server.CommandExecuteStatus == IWCommandExecuteStatus.Cancelled, canceled by the user.");
					_cmdMgr.ContextItems.RemoveByName("weldaVo.SelectedWObject");
					_cmdMgr.UpdateGlobalCache(wSave2Server);
					Log.TraceExit();
					return null;
				}
				result = SavenUploadVirtualDocument(wSave2Server, preSaveFile, wCurrentFile, exportAsFixedFormatParameters, ref Cancel);
			}
			catch (COMException ex)
			{
				// A COMException with this one error code is swallowed without logging or a
				// message. All other exceptions are published and shown with the file's name.
				if (ex.ErrorCode != -2146827284)
				{
					WProdCloudLog.PublishException(ExceptionType.Error, ex);
					string message = string.Format(LocalizableResources.ERROR_SAVETOWORKSITE, (wCurrentFile != null) ? wCurrentFile.FullName : "");
					using (new EnableThemingInScope(enable: true))
					{
						iwErrorBox.Show(message, ex);
					}
				}
			}
			catch (Exception ex2)
			{
				WProdCloudLog.PublishException(ExceptionType.Error, ex2);
				string message2 = string.Format(LocalizableResources.ERROR_SAVETOWORKSITE, (wCurrentFile != null) ? wCurrentFile.FullName : "");
				using (new EnableThemingInScope(enable: true))
				{
					iwErrorBox.Show(message2, ex2);
				}
			}
			finally
			{
				// Only a file resolved from the active document is disposed, and only if resolving
				// it succeeded.
				if (isActiveFile && wCurrentFile != null)
				{
					(wCurrentFile as IWAddinFileCache)?.Dispose();
				}
			}
			// Also reached after a caught exception, so the selection item is removed on that path
			// too.
			_cmdMgr.ContextItems.RemoveByName("weldaVo.SelectedWObject");
			Log.TraceExit();
			return result;
		}

		protected void NotifyFileDeleted(IWAddinFile wFile)
		{
			// A file with no full name raises nothing, because subscribers are given only the
			// name.
			if (wFile == null || string.IsNullOrEmpty(wFile.FullName))
			{
				return;
			}
			FileDeletedEventArgs e = new FileDeletedEventArgs
			{
				FileName = wFile.FullName
			};
			this.DocumentDeleted?.Invoke(this, e);
		}

		/// <summary>
		/// Resolves the save command, either the one given or the "WSSaveDocument" command, and
		/// returns it through the ref parameter. It returns false if none is found, and otherwise
		/// the command's IsSaveAllowed.
		/// </summary>
		private bool IsSavedAllowed(ref IWAddinSaveDocument wSave2Server, bool isUIVisible, string destinationFolderID)
		{
			IWAddinBaseInterface3 cmdBase = wSave2Server ?? _cmdMgr.GetCommandByID("WSSaveDocument", true) as IWAddinSaveDocument;
			if (cmdBase == null)
			{
				return false;
			}
			_cmdMgr.SetBaseInterface(ref cmdBase);
			cmdBase.IsUIVisible = isUIVisible;
			wSave2Server = cmdBase as IWAddinSaveDocument;
			// With the UI shown, a destination and a local file name left from an earlier run are
			// removed, so the command starts without them.
			if (isUIVisible)
			{
				_cmdMgr.ContextItems?.RemoveByName("DestinationObject");
				_cmdMgr.ContextItems?.RemoveByName("weldaVo.Local.FileFullName");
			}
			// destinationFolderID is used only when no destination item exists. With the UI hidden
			// and a destination already set, the argument is ignored.
			if (_cmdMgr.ContextItems.ObjectByName("DestinationObject") == null && !string.IsNullOrEmpty(destinationFolderID))
			{
				_cmdMgr.ContextItems.Add("DestinationObject", destinationFolderID);
			}
			return wSave2Server.IsSaveAllowed;
		}

		/// <summary>
		/// Prepares the save command for its first run and runs it. The default description is
		/// derived from the file name, the target disposition is set and any previous virtual
		/// document is cleared. The raw return code is passed back for SaveToweldaVo to test
		/// against 1.
		/// </summary>
		private long GetVirtualDocumentPreSave(IWAddinSaveDocument wSave2Server, IWAddinFile wCurrentFile, IWEnumSaveDisposition saveDispType)
		{
			wCurrentFile.DefaultDescription = WDocumentManager.GetDescriptionFromFileName(wCurrentFile.FullName, _cmdMgr.WOptions);
			wSave2Server.ActiveFile = wCurrentFile;
			wSave2Server.FileSaveDisposition = saveDispType;
			// Cleared so that UploadVirtualFileToServer can tell whether the command attached a
			// virtual document itself before it sets one.
			wSave2Server.VirtualDocument = null;
			BaseOfficeAppPatcher.CloseCompareSourceDocuments(_cmdMgr.Application);
			// Only the two new-version dispositions pass the fixed-format command's file
			// extension, and only while Execute runs. The item is removed as soon as Execute
			// returns.
			if (saveDispType == IWEnumSaveDisposition.iwSaveAsNewVersion || saveDispType == IWEnumSaveDisposition.iwSaveAsNewVersionWithCheckin)
			{
				if (wSave2Server is IWAddinSaveAsFixedFormatDocument fixedFormatCommand)
				{
					_cmdMgr.ContextItems.Add("pelviRel.Save.NewVersionFileExtension", fixedFormatCommand.FileExtension);
				}
			}
			long result = wSave2Server.Execute();
			_cmdMgr.ContextItems.RemoveByName("pelviRel.Save.NewVersionFileExtension");
			return result;
		}

		/// <summary>
		/// Takes the virtual document from the command, saves the Office file to its path, and
		/// uploads it if the server is reachable. It returns the uploaded document only. A
		/// successful local save with the server unreachable still returns null, and a failed local
		/// save clears the virtual document's FilePath.
		/// </summary>
		internal IWDocument SavenUploadVirtualDocument(IWAddinSaveDocument wSave2Server, IWAddinFile preSaveFile, IWAddinFile wCurrentFile, IExportAsFixedFormatParams exportAsFixedFormatParameters, ref bool Cancel)
		{
			Log.TraceEnter();
			IWDocument virtualDoc = GetVirtualDocnRaiseSaveAsEvent(wSave2Server, wCurrentFile, ref Cancel);
			IWDocument uploadedDoc = null;
			if (virtualDoc == null || Cancel)
			{
				Log.TraceExit("Unable to get virtual document " + wCurrentFile.FullName);
				return null;
			}
			if (SaveVirtualFileLocally(virtualDoc, wCurrentFile, exportAsFixedFormatParameters, ref Cancel))
			{
				_cmdMgr.RemoveCachedFile(virtualDoc.FilePath);
				// Link inheritance applies only to Drive files whose profile content_type is "5",
				// that carry a server link, and only while the OLE linking feature is enabled.
				if (wCurrentFile.FileType == EnumFileType.Drive && wCurrentFile.DriveDocument?.DocumentProfile?.content_type=="5" && wCurrentFile.DriveDocument.DocumentProfile.HasWorkSiteLink && WOfficeSettings.OleLinking.FeatureEnabled)
				{
					virtualDoc.InheritiMangeLink(wCurrentFile.DriveDocument.DocumentProfile);
				}
				_cmdMgr.UpdateLinkContentType(virtualDoc, wCurrentFile.Object, wCurrentFile.FullName);
				if (IsServerAvailable(virtualDoc))
				{
					IWDocument result = UploadVirtualFileToServer(wSave2Server, virtualDoc, preSaveFile, wCurrentFile, exportAsFixedFormatParameters, ref Cancel);
					uploadedDoc = result;
					// Relating the fixed-format export to its source requires the source's
					// WDocument and the RelateToFixedFormatDocument flag.
					if (preSaveFile.WDocument != null && exportAsFixedFormatParameters != null && exportAsFixedFormatParameters.RelateToFixedFormatDocument)
					{
						IWAddinRelateDocuments relateCommand = (IWAddinRelateDocuments)_cmdMgr.GetNonStandardCommand("FixedFormatRelate");
						relateCommand.RelateFixedFormatDocument(preSaveFile.WDocument, result);
					}
				}
				else
				{
					Log.Info("Server is not reachable for " + virtualDoc.FilePath);
					// With the server unreachable, a fixed-format export can still be opened from
					// its local path when OpenAfterExport is set.
					if (exportAsFixedFormatParameters != null && exportAsFixedFormatParameters.OpenAfterExport)
					{
						_cmdMgr.OpenDocumentForViewing(virtualDoc, _cmdMgr.WOptions);
					}
				}
			}
			else
			{
				virtualDoc.FilePath = string.Empty;
			}
			// Runs on every path after a virtual document was found, including a failed local
			// save.
			_cmdMgr.UpdateGlobalCache(wSave2Server);
			Log.TraceExit();
			return uploadedDoc;
		}

		/// <summary>
		/// Closes a managed file, returning the result of either the unlock or the manager's close
		/// handling.
		/// </summary>
		public bool HandleFileClose(IWAddinFile wAddinFile, ref bool Cancel)
		{
			IWCommandExecuteStatus status = IWCommandExecuteStatus.None;
			// A document listed in the conflict map is being saved from SavenSyncToweldaVo.
			// Closing it during that save unlocks it with conflict detection switched off, and the
			// flag is removed right away so later unlocks check conflicts again. wAddinFile and
			// its WDocument must not be null.
			if (_conflictIDMap.TryGetValue(wAddinFile.WDocument.ID, out var value) && value == IWEnumSaveDisposition.iwDiscardCheckout)
			{
				_cmdMgr.ContextItems.Add("weldaVo.IgnoreConflictDetection", true);
				bool result = _cmdMgr.UnlockDocument(wAddinFile);
				_cmdMgr.ContextItems.RemoveByName("weldaVo.IgnoreConflictDetection");
				return result;
			}
			// Default close path through the manager, used when no conflict entry applies.
			return _cmdMgr.HandleFileClose(wAddinFile.Object, wAddinFile.WDocument.FilePath, ref Cancel, ref status, true, false);
		}

		public virtual void GetActiveDocument4WAddinFile(ref IWAddinFile wFile, bool addCache)
		{
			_cmdMgr.GetActiveDocument4WAddinFile(_cmdMgr.WOptions, ref wFile, addCache);
		}

		public virtual void UpdateLinkStreamInfo(IWAddinFile wFile)
		{
			_cmdMgr.UpdateLinkStreamInfo(wFile);
		}

		/// <summary>
		/// Writes the file to the virtual document's path, unless a file already exists there and
		/// that path is the current file's own path. For example, a virtual path equal to
		/// wCurrentFile.FullName that exists on disk counts as saved without another write. After a
		/// save that was not cancelled, the file's UTC creation and write times are copied into the
		/// profile.
		/// </summary>
		private bool SaveVirtualFileLocally(IWDocument virtualDoc, IWAddinFile wCurrentFile, IExportAsFixedFormatParams exportAsFixedFormatParameters, ref bool Cancel)
		{
			bool saved = FileUtil.FileExists(virtualDoc.FilePath) == FileUtil.FileExistsResult.Exists;
			if (!saved || string.Compare(virtualDoc.FilePath, wCurrentFile.FullName, StringComparison.OrdinalIgnoreCase) != 0)
			{
				saved = SavingVirtualDocumentLocally(virtualDoc, wCurrentFile, exportAsFixedFormatParameters, ref Cancel);
			}
			if (saved && !Cancel)
			{
				_cmdMgr.RemoveCachedFile(virtualDoc.FilePath);
				FileInfo fileInfo = new FileInfo(virtualDoc.FilePath);
				virtualDoc.SetAttributeByID(WSProfileAttributeID.imProfileFileCreateDate, fileInfo.CreationTimeUtc);
				virtualDoc.SetAttributeByID(WSProfileAttributeID.imProfileFileEditDate, fileInfo.LastWriteTimeUtc);
			}
			return saved;
		}

		private IWDocument GetVirtualDocnRaiseSaveAsEvent(IWAddinSaveDocument wSave2Server, IWAddinFile wCurrentFile, ref bool Cancel)
		{
			Log.TraceEnter();
			// The target document is read from the command's "weldaVo.Save.VirtualDocument"
			// context item. A missing item or an empty FilePath ends the save.
			if (!(((IWCommand)wSave2Server).ContextItems?.ObjectByName("weldaVo.Save.VirtualDocument") is IWDocument virtualDoc))
			{
				Log.TraceExit("GetVirtualDocnRaiseSaveAsEvent : Missing virtualDoc.");
				return null;
			}
			if (string.IsNullOrEmpty(virtualDoc.FilePath))
			{
				Log.Warn("GetVirtualDocnRaiseSaveAsEvent: can't upload file: " + virtualDoc.FilePath + " is empty.");
				Log.TraceExit();
				return null;
			}
			// AsNewVersion is true when the current document and the virtual document share a
			// document number. A file with no WDocument gets a null source profile and
			// AsNewVersion false.
			WOfficeSaveAsEventArgs wOfficeSaveAsEventArgs = new WOfficeSaveAsEventArgs
			{
				DocumentProfile = (wCurrentFile.WDocument != null) ? WDocumentProfile.Parse(wCurrentFile.WDocument) : null,
				NewDocumentProfile = WDocumentProfile.Parse(virtualDoc),
				AsNewVersion = (wCurrentFile.WDocument != null && wCurrentFile.WDocument.DocNum == virtualDoc.DocNum),
				OfficeDocument = wCurrentFile.Object,
				ServerName = virtualDoc.Server?.Display_name
			};
			// The host action is chosen by a case-insensitive substring of the application name,
			// tested in the order word, excel, powerpoint, visio, project. An application matching
			// none of them raises no action, and the save continues.
			string appName = _cmdMgr.ApplicationName.ToLowerInvariant();
			if (appName.Contains("word"))
			{
				WPlugInHost.ThisHost?.OnAction(WordPlugInHost.SupportedActions.saveasToServer, wOfficeSaveAsEventArgs);
			}
			else if (appName.Contains("excel"))
			{
				WPlugInHost.ThisHost?.OnAction(ExcelPlugInHost.SupportedActions.saveasToServer, wOfficeSaveAsEventArgs);
			}
			else if (appName.Contains("powerpoint"))
			{
				WPlugInHost.ThisHost?.OnAction(PowerPointPlugInHost.SupportedActions.saveasToServer, wOfficeSaveAsEventArgs);
			}
			else if (appName.Contains("visio"))
			{
				WPlugInHost.ThisHost?.OnAction(VisioPlugInHost.SupportedActions.saveasToServer, wOfficeSaveAsEventArgs);
			}
			else if (appName.Contains("project"))
			{
				WPlugInHost.ThisHost?.OnAction(ProjectPlugInHost.SupportedActions.saveasToServer, wOfficeSaveAsEventArgs);
			}
			// A plug-in that sets Cancel on the event arguments stops the save before anything is
			// written locally.
			if (wOfficeSaveAsEventArgs.Cancel)
			{
				Cancel = true;
				Log.TraceExit("Cancaled by PluginHost.");
				return null;
			}
			Log.TraceExit();
			return virtualDoc;
		}

		/// <summary>
		/// Second command run, which uploads the locally saved file. It runs under _lock. The
		/// command's save-as option and disposition items are taken off while
		/// DocumentAfterLocalSaveAs subscribers run and put back before Execute. Cancel is set from
		/// the result, and the document the server returned is passed on for post-save handling.
		/// </summary>
		private IWDocument UploadVirtualFileToServer(IWAddinSaveDocument wSave2Server, IWDocument virtualDoc, IWAddinFile preSaveFile, IWAddinFile wCurrentFile, IExportAsFixedFormatParams exportAsFixedFormatParameters, ref bool Cancel)
		{
			Log.TraceEnter();
			lock (_lock)
			{
				if (virtualDoc == null)
				{
					Log.TraceExit("Virtual doc is null");
					return null;
				}
				if (!IsServerAvailable(virtualDoc))
				{
					Log.TraceExit("The server is not available");
					return null;
				}
				GetSaveDispositionOptions(wSave2Server, out var saveOption, out var saveDisposition);
				NotifyPostLocalSave(WOfficeApplication, virtualDoc, preSaveFile, exportAsFixedFormatParameters);
				// Computed before Execute from the file's state on disk; see
				// GetUpdateFileLockOption.
				wSave2Server.FileLockOption = GetUpdateFileLockOption(virtualDoc.FilePath, exportAsFixedFormatParameters);
				SetSaveDispositionOptions(wSave2Server, saveOption, saveDisposition);
				// The local virtual document is attached only if the command has none, the
				// document is virtual and it has a VirtualID.
				if (wSave2Server.VirtualDocument == null && virtualDoc.IsVirtual && !string.IsNullOrEmpty(virtualDoc.VirtualID))
				{
					wSave2Server.VirtualDocument = virtualDoc;
				}
				long returnCode = wSave2Server.Execute();
				// A return code of 1 or a Cancelled status counts as a user cancel, as in
				// SaveToweldaVo.
				Cancel = (returnCode == 1 || ((IWCommand)wSave2Server).CommandExecuteStatus == IWCommandExecuteStatus.Cancelled);
				if (Cancel)
				{
					Log.TraceExit();
					return null;
				}
				IWDocument returnedDoc = HandleReturnedDocPostSave(wSave2Server, virtualDoc, preSaveFile, wCurrentFile, exportAsFixedFormatParameters);
				if (returnedDoc == null)
				{
					Log.TraceExit();
					return null;
				}
				// Cleanup of the pre-save local copy runs only after the server returned a
				// document.
				HandlePreSavedDocument(returnedDoc, preSaveFile, exportAsFixedFormatParameters != null);
				Log.TraceExit();
				return returnedDoc;
			}
		}

		/// <summary>
		/// Updates the UI and local files once the upload has run. A returned document outside an
		/// export updates the window caption and OLE links. A portable document only gets a caption
		/// update. Otherwise the local file is either handed to close monitoring or moved to its
		/// offline path. The three save context items are cleared on every path, and a fixed-format
		/// export may be opened for viewing.
		/// </summary>
		private IWDocument HandleReturnedDocPostSave(IWAddinSaveDocument wSave2Server, IWDocument virtualDoc, IWAddinFile preSaveFile, IWAddinFile wCurrentFile, IExportAsFixedFormatParams exportAsFixedFormatParameters)
		{
			IWDocument returnedDoc = wSave2Server.ReturnWDocument?.WDocument;
			if (returnedDoc != null && exportAsFixedFormatParameters == null)
			{
				_cmdMgr.UpdateWindowCaption(wSave2Server.ReturnWDocument.Object, returnedDoc.FilePath, returnedDoc);
				IWAddinFile returnedFile = _cmdMgr.GetOrAddWAddinFile(wCurrentFile.Object, returnedDoc.FilePath);
				_cmdMgr.HandleOleLinksOnOpen(returnedFile);
				(returnedFile as IWAddinFileCache)?.DisposeCachedOfficeDocument();
			}
			else if (WPortableManager.IsPortableDocument(virtualDoc))
			{
				_cmdMgr.UpdateWindowCaption(null, virtualDoc.FilePath, virtualDoc);
			}
			else if (exportAsFixedFormatParameters == null)
			{
				// Applies only when an earlier step added "weldaVo.Local.FileInUse" and the file
				// is in use or open in Office. The current file then takes the virtual path and
				// document and is watched until it closes, instead of being moved.
				if (_cmdMgr.ContextItems.ObjectByName("weldaVo.Local.FileInUse") != null && (FileUtil.IsInUse(virtualDoc.FilePath) || IsFileOpened(virtualDoc.FilePath)))
				{
					_cmdMgr.ContextItems.RemoveByName("weldaVo.Local.FileInUse");
					wCurrentFile.FullName = virtualDoc.FilePath;
					wCurrentFile.WDocument = virtualDoc;
					_cmdMgr.MonitorFiles2Close(wCurrentFile);
				}
				else if (virtualDoc.MakeOffline())
				{
					string documentFullPath = WDocumentManager.GetDocumentFullPath(virtualDoc, _cmdMgr.WOptions);
					// The file is moved only when the canonical offline path differs from the
					// current path, ignoring case, and nothing exists there yet. For example,
					// identical paths leave the file where it is.
					if (!File.Exists(documentFullPath) && string.Compare(documentFullPath, virtualDoc.FilePath, StringComparison.OrdinalIgnoreCase) != 0)
					{
						_cmdMgr.RemoveCachedFile(preSaveFile.FullName);
						IWAddinFile offlineFile = _cmdMgr.GetOrAddWAddinFile(null, documentFullPath);
						offlineFile.WDocument = virtualDoc;
						WDocProfileManager.WriteBackupDocumentProfile(virtualDoc, documentFullPath);
						int activeDocumentFileFormat = BaseOfficeAppPatcher.GetActiveDocumentFileFormat(_cmdMgr.Application);
						// The Office document is saved again to the canonical path in the active
						// format. The old path is then removed from the MRU with deleteLocal set,
						// and the profile and cache are repointed to the new path.
						BaseOfficeAppPatcher.SaveDocumentWatchFormatInstalled(_cmdMgr.Application, preSaveFile.Object, documentFullPath, activeDocumentFileFormat, -1);
						_cmdMgr.RemoveCachedFile(documentFullPath);
						if (WOfficeApplication != null)
						{
							WOfficeApplication.RemoveFromFileMRU(virtualDoc.FilePath, deleteLocal: true);
						}
						else
						{
							BaseOfficeAppPatcher.RemoveFromFileMRU(_cmdMgr.Application, virtualDoc.FilePath, true);
						}
						virtualDoc.FilePath = documentFullPath;
						if (!string.IsNullOrEmpty(virtualDoc.checkout_path))
						{
							// checkout_path follows the move only when it was already set.
							virtualDoc.checkout_path = documentFullPath;
						}
						WDocProfileManager.WriteDocumentProfile(virtualDoc, documentFullPath);
						WDocProfileManager.RestoreDocumentProfile(documentFullPath);
						_cmdMgr.RemoveCachedFile(documentFullPath);
						(offlineFile as IWAddinFileCache).DisposeCachedOfficeDocument();
					}
				}
			}
			((IWCommand)wSave2Server).ContextItems.RemoveByName("weldaVo.Save.SaveAsOption");
			((IWCommand)wSave2Server).ContextItems.RemoveByName("weldaVo.Save.SaveDisposition");
			((IWCommand)wSave2Server).ContextItems.RemoveByName("weldaVo.Save.VirtualDocument");
			_cmdMgr.UpdateGlobalCache(wSave2Server);
			if (returnedDoc == null)
			{
				return returnedDoc;
			}
			if (exportAsFixedFormatParameters != null && exportAsFixedFormatParameters.OpenAfterExport)
			{
				_cmdMgr.OpenDocumentForViewing(returnedDoc, _cmdMgr.WOptions);
			}
			return returnedDoc;
		}

		/// <summary>
		/// Cleans up the local copy that existed before the save. It returns true when that copy
		/// was marked for deletion or an unlock succeeded, and false when inputs are missing or the
		/// upload did not produce a new version of the same document. The cache entry it obtains is
		/// disposed only when GetOrAddWAddinFile returned one.
		/// </summary>
		private bool HandlePreSavedDocument(IWDocument postSaveWDoc, IWAddinFile preSaveFile, bool isExportedasFixedFormat)
		{
			if (postSaveWDoc == null || preSaveFile == null || preSaveFile.WDocument == null)
			{
				return false;
			}
			// The literal ID "offline!0.0" marks an offline document. For such documents the
			// document number and version checks below are skipped.
			bool isOfflineDocument = !string.IsNullOrEmpty(preSaveFile.WDocument.ID) && preSaveFile.WDocument.ID == "offline!0.0";
			_cmdMgr.RemoveCachedFile(preSaveFile);
			bool disposeFile = true;
			IWAddinFile wFile = _cmdMgr.GetOrAddWAddinFile(null, preSaveFile.FullName);
			try
			{
				if (wFile == null)
				{
					wFile = preSaveFile;
					disposeFile = false;
				}
				if (!isOfflineDocument)
				{
					if (wFile.WDocument == null)
					{
						wFile.WDocument = preSaveFile.WDocument;
					}
					// Example: document 42 version 3 before the save and 42 version 4 after goes
					// on to cleanup. The same version, or a different document number, returns
					// false.
					if (postSaveWDoc.DocNum != wFile.WDocument.DocNum)
					{
						return false;
					}
					if (postSaveWDoc.VersionNumber == wFile.WDocument.VersionNumber)
					{
						return false;
					}
				}
				bool result = false;
				bool deleteLocalFile = false;
				if (wFile.WDocument != null)
				{
					bool keepLatestOnly = _cmdMgr.IsOptionEnabled("common", "iwOnlyKeepLatestVersionatLocal", defaultValue: true);
					bool isPortable = WPortableManager.GetPortableDocumentType(wFile.WDocument) == WPortableManager.PortableDocumentType.OfflineNewDocument || WPortableManager.GetPortableDocumentType(wFile.WDocument) == WPortableManager.PortableDocumentType.OfflineNewVersion;
					bool isModified = !isPortable && WDocumentManager.IsWorkSiteFileModified(wFile.FullName, _cmdMgr.WOptions);
					// The local copy is marked for deletion only if it is portable, or if only the
					// latest version is kept locally and the file is unmodified. It must also
					// exist, not be in use and not be open in Office.
					if ((isPortable || (keepLatestOnly && !isModified)) && FileUtil.FileExists(wFile.FullName) == FileUtil.FileExistsResult.Exists && !FileUtil.IsInUse(wFile.FullName) && BaseOfficeAppPatcher.GetOfficeObjectByFileName(_cmdMgr.Application, wFile.FullName) == null)
					{
						deleteLocalFile = true;
						NotifyFileDeleted(wFile);
						result = true;
					}
					// A fixed-format export into a document that does not allow snapshots unlocks
					// the document and sets the local file read-only. A failure to set the
					// attribute is ignored.
					if (isExportedasFixedFormat && !wFile.WDocument.IsOperationAllowed(IWEnumFileOperation.iwFileOpertionAddSnapshot))
					{
						result = _cmdMgr.UnlockDocument(wFile);
						if (result)
						{
							_cmdMgr.RemoveCachedFile(wFile);
						}
						try
						{
							File.SetAttributes(wFile.FullName, FileAttributes.ReadOnly);
						}
						catch
						{
						}
					}
				}
				else
				{
					// A file with no WDocument uses the delete-after-import option to decide about
					// its local copy.
					deleteLocalFile = _cmdMgr.IsOptionEnabled("common", "iwDeleteLocalFilePostImport");
				}
				// The local delete is carried out through the MRU removal call, with
				// deleteLocalFile as its flag.
				if (WOfficeApplication != null)
				{
					WOfficeApplication.RemoveFromFileMRU(preSaveFile.FullName, deleteLocalFile);
				}
				else
				{
					BaseOfficeAppPatcher.RemoveFromFileMRU(_cmdMgr.Application, preSaveFile.FullName, deleteLocalFile);
				}
				return result;
			}
			finally
			{
				if (disposeFile)
				{
					(wFile as IWAddinFileCache).Dispose();
				}
			}
		}

		/// <summary>
		/// A null offApp falls back to the manager's Office application.
		/// </summary>
		protected void NotifyPostLocalSave(IWOfficeApplication offApp, IWDocument virtualDoc, IWAddinFile preSaveFile, IExportAsFixedFormatParams exportAsFixedFormatParameters)
		{
			PostFileSaveEventArgs e = new PostFileSaveEventArgs
			{
				PreSaveFile = preSaveFile,
				VirtualDocument = virtualDoc,
				FixedFormatParams = exportAsFixedFormatParameters,
				OfficeApplication = (offApp ?? WOfficeApplication)
			};
			DocumentAfterLocalSaveAs?.Invoke(this, e);
		}

		/// <summary>
		/// Uses the document's server, or the preferred server if it has none. When the server is
		/// null or unreachable, a portable document gets a caption update. An offline new document
		/// also gets its create date set from the file and its profile written before false is
		/// returned.
		/// </summary>
		private bool IsServerAvailable(IWDocument virtualDoc)
		{
			IWWeldaVoServer server = virtualDoc.Server ?? WServerMgr.Instance.PreferredServer;
			if (server == null || !server.IsReachable)
			{
				if (WPortableManager.IsPortableDocument(virtualDoc))
				{
					_cmdMgr.UpdateWindowCaption(null, virtualDoc.FilePath, virtualDoc);
					if (WPortableManager.GetPortableDocumentType(virtualDoc) == WPortableManager.PortableDocumentType.OfflineNewDocument)
					{
						virtualDoc.SetAttributeByID(WSProfileAttributeID.imProfileCreateDate, File.GetCreationTimeUtc(virtualDoc.FilePath));
						WDocProfileManager.WriteDocumentProfile(virtualDoc, virtualDoc.FilePath);
						_cmdMgr.RemoveCachedFile(virtualDoc.FilePath);
					}
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// The default is iwFileUnlock. A fixed-format export, or a file that exists on disk and is
		/// not open in Office, gets iwFileLockOption_DoNotDoAnything instead. For example, a closed
		/// file still on disk is left as it is, and an open document is unlocked.
		/// </summary>
		private IWEnumFileLockOption GetUpdateFileLockOption(string filePath, IExportAsFixedFormatParams exportAsFixedFormatParameters)
		{
			IWEnumFileLockOption result = IWEnumFileLockOption.iwFileUnlock;
			if (exportAsFixedFormatParameters != null)
			{
				result = IWEnumFileLockOption.iwFileLockOption_DoNotDoAnything;
			}
			else if (FileUtil.FileExists(filePath) == FileUtil.FileExistsResult.Exists && !IsFileOpened(filePath))
			{
				result = IWEnumFileLockOption.iwFileLockOption_DoNotDoAnything;
			}
			return result;
		}

		private bool IsFileOpened(string filePath)
		{
			if (WOfficeApplication.IsFileOpened(filePath))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Reads and removes the command's save-as option and disposition items, so that
		/// SetSaveDispositionOptions can restore them later.
		/// </summary>
		private static void GetSaveDispositionOptions(IWAddinSaveDocument wSave2Server, out object saveOption, out object saveDisposition)
		{
			saveOption = ((IWCommand)wSave2Server).ContextItems.ObjectByName("weldaVo.Save.SaveAsOption");
			saveDisposition = ((IWCommand)wSave2Server).ContextItems.ObjectByName("weldaVo.Save.SaveDisposition");
			((IWCommand)wSave2Server).ContextItems.RemoveByName("weldaVo.Save.SaveAsOption");
			((IWCommand)wSave2Server).ContextItems.RemoveByName("weldaVo.Save.SaveDisposition");
		}

		/// <summary>
		/// Restores only the values that were present, so an item that was absent stays absent.
		/// </summary>
		private static void SetSaveDispositionOptions(IWAddinSaveDocument wSave2Server, object saveOption, object saveDisposition)
		{
			if (saveOption != null)
			{
				((IWCommand)wSave2Server).ContextItems.Add("weldaVo.Save.SaveAsOption", saveOption);
			}
			if (saveDisposition != null)
			{
				((IWCommand)wSave2Server).ContextItems.Add("weldaVo.Save.SaveDisposition", saveDisposition);
			}
		}

		/// <summary>
		/// Saves the Office document to the virtual document's path, as a native save or as a
		/// fixed-format export. It then writes the document profile and may update footer metadata.
		/// The host's print event is suppressed while this runs. The document's Saved flag is put
		/// back when it was unsaved before this call.
		/// </summary>
		private bool SavingVirtualDocumentLocally(IWDocument virtualDoc, IWAddinFile wCurrentFile, IExportAsFixedFormatParams exportAsFixedFormatParameters, ref bool Cancel)
		{
			Log.TraceEnter();
			_cmdMgr.SkipPrintEvent = true;
			bool saved = false;
			try
			{
				string fullName = string.Empty;
				// wasSaved records whether the document had unsaved changes, so the Saved flag can
				// be restored after a failure or a save to another path.
				bool wasSaved = BaseOfficeAppPatcher.IsFileSaved(_cmdMgr.Application, wCurrentFile.Object);
				object fileFormat = null;
				int fileSaveAsType = BaseOfficeAppPatcher.GetFileSaveAsType(_cmdMgr.Application, virtualDoc.NativeTypeIndex, virtualDoc.NativeType, ref fileFormat);
				IWOfficeDocument officeDoc = (wCurrentFile as IWAddinFileCache)?.CachedOfficeDocument ?? WOfficeDocumentFactory.CreateOfficeDocument(wCurrentFile.Object, _cmdMgr.Application);
				if (officeDoc != null)
				{
					fullName = officeDoc.GetFullName(true);
					// When the target path differs from the current file and the registry option
					// is set, the document is marked saved before it is written to the new path.
					if (string.Compare(virtualDoc.FilePath, wCurrentFile.FullName, StringComparison.OrdinalIgnoreCase) != 0 && SetSavedFlag())
					{
						officeDoc.Saved = true;
					}
				}
				bool updateFooter = false;
				if (exportAsFixedFormatParameters == null)
				{
					IWAddinFile savedFile = null;
					// Saving to a different path moves the cache entry from the old path to a new
					// entry bound to the virtual document.
					if (string.Compare(wCurrentFile.FullName, virtualDoc.FilePath, StringComparison.OrdinalIgnoreCase) != 0)
					{
						_cmdMgr.RemoveCachedFile(wCurrentFile.FullName);
						savedFile = _cmdMgr.GetOrAddWAddinFile(null, virtualDoc.FilePath);
						savedFile.WDocument = virtualDoc;
					}
					// A backup of the profile is written before the save. The profile is written
					// again and restored after the save.
					WDocProfileManager.WriteBackupDocumentProfile(virtualDoc, virtualDoc.FilePath);
					saved = BaseOfficeAppPatcher.SaveDocumentWatchFormatInstalled(_cmdMgr.Application, wCurrentFile.Object, virtualDoc.FilePath, fileSaveAsType, fileFormat);
					if (saved)
					{
						savedFile = _cmdMgr.GetOrAddWAddinFile(null, virtualDoc.FilePath);
						if (string.Compare(savedFile.FullName, virtualDoc.FilePath, StringComparison.OrdinalIgnoreCase) == 0)
						{
							wCurrentFile = savedFile;
						}
					}
					_cmdMgr.RemoveSmartDocumentTag(wCurrentFile);
					// Footer updates are flagged when the IDs differ (a new version), or for an
					// online virtual document whose path changed or when the footer AutoInsert
					// option is on.
					if (saved && string.Compare(virtualDoc.FilePath, wCurrentFile.FullName, StringComparison.OrdinalIgnoreCase) == 0)
					{
						SavingDocument(wCurrentFile, ref Cancel);
						if (!string.IsNullOrEmpty(virtualDoc.VirtualID) && string.Compare(virtualDoc.VirtualID, wCurrentFile.WDocument?.ID, StringComparison.OrdinalIgnoreCase) != 0)
						{
							Log.Debug("IDs are different - saving as a new version; the footer should be updated");
							updateFooter = true;
						}
						else if (virtualDoc.IsOnlineVirtual && ((!string.IsNullOrEmpty(fullName) && !string.Equals(fullName, virtualDoc.FilePath, StringComparison.OrdinalIgnoreCase)) || WOptionsManager.GetOptionValueAsBoolean(_cmdMgr.WOptions, "footer", "AutoInsert", false)))
						{
							Log.Debug("File paths are different — saving as a new file; the footer should be updated");
							updateFooter = true;
						}
					}
				}
				else
				{
					exportAsFixedFormatParameters.OutputFileName = virtualDoc.FilePath;
					saved = BaseOfficeAppPatcher.SaveAsFixedFormatDocument(_cmdMgr.Application, wCurrentFile.Object, exportAsFixedFormatParameters);
				}
				// A failed save of a document that was previously unsaved clears the Saved flag
				// again and returns false at once.
				if (!saved && !wasSaved)
				{
					IWOfficeDocument cachedOfficeDocument = (wCurrentFile as IWAddinFileCache).CachedOfficeDocument;
					if (cachedOfficeDocument != null)
					{
						cachedOfficeDocument.Saved = wasSaved;
					}
					_cmdMgr.SkipPrintEvent = false;
					Log.TraceExit($"{saved}");
					return saved;
				}
				// The profile is also written when the save failed but a file already exists at
				// the path, a case reached only when the document had no unsaved changes.
				if (saved || FileUtil.FileExists(virtualDoc.FilePath) == FileUtil.FileExistsResult.Exists)
				{
					WDocProfileManager.WriteDocumentProfile(virtualDoc, virtualDoc.FilePath);
					WDocProfileManager.RestoreDocumentProfile(virtualDoc.FilePath);
					UpdateState updateState = UpdateState.None;
					if (updateFooter)
					{
						updateState = _cmdMgr.UpdateMetadata(virtualDoc);
					}
					// A completed metadata update runs the native save again. A None result with
					// footer updates pending refreshes the existing footer fields instead, and
					// Cancelled skips both.
					if (updateState == UpdateState.Completed)
					{
						SavingDocument(wCurrentFile, ref Cancel);
					}
					else if (updateFooter && updateState != UpdateState.Cancelled)
					{
						_cmdMgr.UpdateExistingFieldsInFooter(virtualDoc.FilePath, wCurrentFile, true, updateState == UpdateState.None);
					}
					_cmdMgr.RemoveCachedFile(virtualDoc.FilePath);
				}
				if (!wasSaved && WOfficeApplication != null)
				{
					IWOfficeDocument officeDocument = WOfficeApplication.GetOfficeDocument(fullName, false);
					if (officeDocument != null)
					{
						officeDocument.Saved = wasSaved;
					}
				}
			}
			finally
			{
				_cmdMgr.SkipPrintEvent = false;
			}
			Log.TraceExit($"{saved}");
			return saved;
		}

		/// <summary>
		/// Returns true only when the current user's "SetSaved" registry value parses as the
		/// integer 1. A missing key or value returns false, and a value that does not parse is
		/// logged and also returns false.
		/// </summary>
		private static bool SetSavedFlag()
		{
			using (IfVelveMexRegistryKey key = VelveMexRegistry.CurrentUser().OpenSubKey("Software\\weldaVo\\Work\\10.0\\Client\\Office\\"))
			{
				if (key != null)
				{
					if (int.TryParse(key.GetValue("SetSaved", 0).ToString(), out var result))
					{
						if (result == 1)
						{
							return true;
						}
					}
					else
					{
						Log.Warn("Failed to parse 'SetSaved' registry value as an integer");
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Null while the command manager or its Office application is null.
		/// </summary>
		protected IWOfficeApplication WOfficeApplication => _cmdMgr?.OfficeApplication;

		/// <summary>
		/// Records the document ID with iwDiscardCheckout, replacing any existing entry. Files
		/// without a WDocument are ignored.
		/// </summary>
		private void Add2ConflictMap(IWAddinFile wCurrentFile)
		{
			if (wCurrentFile == null || wCurrentFile.WDocument == null)
			{
				return;
			}
			if (_conflictIDMap.ContainsKey(wCurrentFile.WDocument.ID))
			{
				_conflictIDMap.Remove(wCurrentFile.WDocument.ID);
			}
			_conflictIDMap.Add(wCurrentFile.WDocument.ID, IWEnumSaveDisposition.iwDiscardCheckout);
		}

		/// <summary>
		/// Requires wCurrentFile and its WDocument to be non-null. An absent ID is a no-op.
		/// </summary>
		private void RemoveFromConflictMap(IWAddinFile wCurrentFile)
		{
			if (_conflictIDMap.ContainsKey(wCurrentFile.WDocument.ID))
			{
				_conflictIDMap.Remove(wCurrentFile.WDocument.ID);
			}
		}

		/// <summary>
		/// Runs the host's native save with ExecuteNativeMso set for the duration, and clears it in
		/// finally even on an exception. Exceptions are logged and give false. Cancel can be set by
		/// the native save call.
		/// </summary>
		private bool SavingDocument(IWAddinFile wsFile, ref bool Cancel)
		{
			Log.TraceEnter();
			bool saved = false;
			try
			{
				_cmdMgr.ExecuteNativeMso = true;
				saved = BaseOfficeAppPatcher.SavingDocument(_cmdMgr.Application, wsFile, ref Cancel);
			}
			catch (Exception ex)
			{
				Log.Error("An exception catched", ex);
			}
			finally
			{
				_cmdMgr.ExecuteNativeMso = false;
			}
			Log.TraceExit($"{saved}");
			return saved;
		}

		/// <summary>
		/// Standard dispose pattern; finalization is suppressed because cleanup here is
		/// managed-only.
		/// </summary>
		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Detaches both CommandsManager handlers, disposes the post-save manager and empties the
		/// conflict map. Any exception during this cleanup is swallowed.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposing)
			{
				return;
			}
			try
			{
				_cmdMgr.ManagedFileBeforeClose -= CommandsManager_ManagedFileBeforeClose;
				_cmdMgr.ManagedDocumentDeleted -= CommandsManager_ManagedDocumentDeleted;
				_postFileSaveManager.Dispose();
				_postFileSaveManager = null;
				_conflictIDMap.Clear();
			}
			catch
			{
			}
		}
	}
}
