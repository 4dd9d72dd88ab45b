using Com.weldaVo.IWAddinInterfaces;
using Com.weldaVo.WorkOfficeAddIn.Patcher;
using weldaVo.Common.Properties;
using weldaVo.Utilities;
using weldaVo.Work.Integration.Objects;
using weldaVo.Work.Tools;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using System;
using System.Runtime.InteropServices;
using Log = weldaVo.Utilities.Log;

namespace Com.weldaVo.WorkOfficeAddIn
{
    /// <summary>
    /// Maintain the contexts of an Office application and a WAddin dataset. 
    /// </summary>
    public partial class CommandsManager : StandardOleMarshalObject, IWAddinCommon, IWTaskPanelActionHandler, IDisposable
    {
        #region SPECIFIC INTERFACE HANDLER
        /// <summary>
        /// Check for interfaces involving WSFiles.
        /// return bool true and cancelDefault flag if the interface implemented and command properly executed
        /// 
        /// Canceled flag should also be returned as true if the command as implemented failed.
        /// Only Canceled flag and cancelDefault flag being returned means control return to the
        /// caller command (to cancel WeldaVo generated operation)
        /// </summary>
        private bool IsWSFilesHandler(IWAddinBaseInterface baseObject, ref bool Canceled, ref bool cancelDefault)
        {
            bool bReturn = false;
            IWAddinFilesHandler filesHandler = baseObject as IWAddinFilesHandler;
            if (filesHandler == null)
            {
                return bReturn;
            }
            bReturn = true;
            IWAddinFile activeFile = null;
            try
            {
                if(!BaseOfficeAppPatcher.IsAllowedinProtectedView(Application, LocalizableResources.IDS_PROTECTEDVIEW_COMMAND))
                {
                    Canceled = true;
                    Log.Debug("IsAllowedinProtectedView is false");
                    return bReturn;
                }
                if (OfficeApplication.IsOperatingInsideOtherContainer())
                {
                    Canceled = true;
                    Log.Debug("IsOperatingInsideOtherContainer is true");
                    return bReturn;
                }
                // For this command is going to be executed, make sure there
                // is active branded documents, either existing in any of the 
                // opened documents or loaded in the current object.
                bool bOkToProceed = false;
                Log.Debug(String.Format("the command {0}'s AttemptFileOperation is {1}", baseObject.Name, filesHandler.AttemptFileOperation.ToString()));
                // Compare and combine run even when no document is open, because they work on
                // files picked from the server. Insert-into-current-folder is also let through
                // with zero open documents; every other operation needs at least one counted
                // document or nothing runs and the method still returns true with both flags left
                // unchanged.
                if (filesHandler.AttemptFileOperation == IWEnumAttemptFileOperation.WAddinCompareDocumentsAttemptOp ||
                        filesHandler.AttemptFileOperation == IWEnumAttemptFileOperation.WAddinCombineDocumentAttemptOp)
                {
                    // no checkout required
                    bOkToProceed = true;
                }
                else if (BaseOfficeAppPatcher.GetDocumentCount(Application, true, true) > 0
                    || filesHandler.AttemptFileOperation == IWEnumAttemptFileOperation.IW_ATTEMPT_FILE_INSERTFILE)
                {
                    bOkToProceed = true;
                }

                // When this stays false the handler is recognised but not executed: the return
                // value is true while Canceled and cancelDefault keep whatever the caller passed
                // in.
                if (bOkToProceed)
                {
                    // make sure the integrated application is assigned.
                    filesHandler.IntegratedApplication = OfficeApplication;
                    filesHandler.ApplicationObject = Application;
                    filesHandler.ApplicationName = _APPLICATION_NAME;

                    filesHandler.ContextItems = ContextItems;
                    filesHandler.Options = ServerMgr.Options; // set every time just in case

                    // Since 10 don't support this means 'activewindow.document' wont work
                    // so we need to tell the com module what the 'active' document is (even in ppt)
                    activeFile = filesHandler.ActiveFile;
                    if (activeFile == null)
                    {
                        // The handler's own ActiveFile wins; the lookup here only fills the gap,
                        // and it may still leave activeFile null, which is passed on as is.
                        GetActiveDocument4WAddinFile(this.WOptions, ref activeFile, false);
                    }

                    filesHandler.ActiveFile = activeFile; //activeFile can be null
                    object UI = null;
                    // A disabled handler clears cancelDefault so the built-in Office command runs
                    // instead; Canceled is not touched on this path.
                    if (!filesHandler.Enabled)
                    {
                        cancelDefault = false;
                    }
                    else
                    {
                        cancelDefault = true;
                        Canceled = false;
                        IWEnumCallbackStatusType res = IWEnumCallbackStatusType.Continue;
                        // Subscribers are told before execution only when the extensibility object
                        // exists; without it res keeps its default and the command always
                        // proceeds.
                        if (g_objWSExtensibility != null)
                        {
                            g_objWSExtensibility.Fire_CommandPreExecute(filesHandler, ref UI, ref res);
                        }

                        // This is the only early exit that returns false after the handler was
                        // recognised, so the caller treats the command as not handled while
                        // Canceled is true and the default action is allowed.
                        if (res == IWEnumCallbackStatusType.Cancel)
                        {
                            cancelDefault = false;
                            Canceled = true;
                            Log.Debug(string.Format("the command {0} has been cancelled by caller.", baseObject.ToString()));
                            return false;
                        }
                        
                        // Because of getaddins, list protocol, etc., we can get into the link situation where the file isn't CI'd yet.  Deal with that here
                        if (filesHandler.AttemptFileOperation == IWEnumAttemptFileOperation.IW_ATTEMPT_FILE_INSERTHYPERLINK)
                        {
                            // check to see if we can insert a link because this could be hi2 fillform and the wdoc could be read-only
                            // or the document could be read only.  Either way, we don't want to go any further because it'll mess up the
                            // semantics of the operation (i.e., insert document pages logic explained in a bit)
                            if (!BaseOfficeAppPatcher.CanInsertLink(Application))
                            {
                                Log.Debug(string.Format("the command {0} return false due to either the application does not support or the selection in active document doesn't allow inserting hyperlink.", baseObject.Name));
                                return false;
                            }
                            string DefaultLinkText = BaseOfficeAppPatcher.GetDocumentDefaultLinkText(Application, out bool showDefaultLinkText);
                            if (!string.IsNullOrEmpty(DefaultLinkText))
                            {
                                // The default link text is added only when non-empty, but
                                // ShowDefaultLinkText is always added, so readers of the context
                                // must allow the text key to be absent.
                                filesHandler.ContextItems.Add("weldaVo.DefaultLinkText", DefaultLinkText);
                            }
                            filesHandler.ContextItems.Add("weldaVo.ShowDefaultLinkText", showDefaultLinkText);
                        }

                        filesHandler.Execute();
                        // Post-processing gets the compare options only when the same object also
                        // implements IWAddinCompareOptions; otherwise it receives null and the
                        // compare pre-check returns at once.
                        AddinFilesHandlerPostExecute(filesHandler, baseObject as IWAddinCompareOptions);
                    }
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, ex);
                // Errors are shown to the user and swallowed, so the method still returns true
                // after a failure inside the try block.
                string errMsg = string.Format(LocalizableResources.ERROR_FILEHANDLER, filesHandler.Name);
                using (new EnableThemingInScope(true))
                {
                    iwErrorBox.Show(errMsg, ex);
                }
            }
            finally
            {
                (activeFile as IWAddinFileCache)?.Dispose();
            }

            return bReturn;
        }

        private void AddinFilesHandlerPostExecute(IWAddinFilesHandler wsFilesHandler, IWAddinCompareOptions options)
        {
            // Post-processing happens only after a successful run with a non-null selection;
            // failed or cancelled runs and a null SelectedFiles skip both the notification and the
            // insert steps.
            if (wsFilesHandler != null && wsFilesHandler.CommandExecuteStatus == IWCommandExecuteStatus.Completed && wsFilesHandler.SelectedFiles != null)
            {
                IWEnumCallbackStatusType res = IWEnumCallbackStatusType.Continue;
                // Unlike the pre-execute call, this dereferences the extensibility object without
                // a null check, so it must be set whenever a command can succeed here.
                g_objWSExtensibility.Fire_CommandPostExecuteSucceeded(wsFilesHandler, ref res);
                // now look at what happens after the command execute
                object postExOfficeDocument = null;
                // from this point we assume only one file is returned, see SDK
                if (wsFilesHandler.AttemptFileOperation == IWEnumAttemptFileOperation.WAddinCompareDocumentsAttemptOp)
                {
                    // The pre-check must run before CompareDocument, because it registers the
                    // files in the opened list and may add NoVersionPrompts set to true when both
                    // sides are the same document.
                    Check4ExistingDocumentPreCompare(wsFilesHandler, options);
                    postExOfficeDocument = BaseOfficeAppPatcher.CompareDocument(Application, g_objWSExtensibility, options);
                    // Adding NoVersionPrompts here after the pre-check may already have added it;
                    // the outcome depends on how ContextItems.Add treats a duplicate name.
                    wsFilesHandler.ContextItems.Add("weldaVo.NoVersionPrompts", false);
                }
                else if (wsFilesHandler.AttemptFileOperation == IWEnumAttemptFileOperation.WAddinCombineDocumentAttemptOp)
                {
                    Check4ExistingDocumentPreCompare(wsFilesHandler, options);
                    postExOfficeDocument = BaseOfficeAppPatcher.CombineDocument(Application, g_objWSExtensibility, options);
                    wsFilesHandler.ContextItems.Add("weldaVo.NoVersionPrompts", false);

                }
                else if (wsFilesHandler.AttemptFileOperation == IWEnumAttemptFileOperation.WAddinCompareMergeDocuments)
                {
                    IWAddinFiles tmpFiles = wsFilesHandler.SelectedFiles;
                    for (int i = 0; i < tmpFiles.Count; i++)
                    {
                        IWAddinFile file = tmpFiles.ItemByIndex(i);
                        // This loop should only really be executed once because we don't want to allow user
                        // to Compare Merge more than one file, but just in case we have expand this in the future...
                        Add2OpenedFiles(file);
                        BaseOfficeAppPatcher.CompareMergeDocument(Application, g_objWSExtensibility, file, wsFilesHandler.AttemptFileOperation);
                        MonitorFiles2Close(file);
                    }
                    wsFilesHandler.ContextItems.Add("weldaVo.NoVersionPrompts", false);
                }
                else if (wsFilesHandler.AttemptFileOperation == IWEnumAttemptFileOperation.IW_ATTEMPT_FILE_INSERTFILE)
                {
                    IWAddinFiles files = wsFilesHandler.SelectedFiles;
                    for (int i = 0; i < files.Count; i++)
                    {
                        IWAddinFile file = files.ItemByIndex(i);
                        BaseOfficeAppPatcher.InsertFile(Application, file, wsFilesHandler.AttemptFileOperation);
                        MonitorFiles2Close(file);
                        // PDFs inserted into the document are queued for deletion; the extension
                        // match ignores case, so ".pdf" and ".PDF" both count.
                        if (String.Compare(file.Extension, ".PDF", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // add this pdf to the pdf list for deleting later
                            AddFiles2Del(file);
                        }
                    }
                }
                else if (wsFilesHandler.AttemptFileOperation == IWEnumAttemptFileOperation.IW_ATTEMPT_FILE_INSERTHYPERLINK ||
                         wsFilesHandler.AttemptFileOperation == IWEnumAttemptFileOperation.WAddinInsertAsLinkAttemptOp ||
                         wsFilesHandler.AttemptFileOperation == IWEnumAttemptFileOperation.WAddinInsertAsWordAttachmentAttemptOp)
                {
                    IWAddinFiles links = wsFilesHandler.SelectedFiles;
                    for (int i = 0; i < links.Count; i++)
                    {
                        IWAddinFile file = links.ItemByIndex(i);
                        // The default link text from the context overrides each file's display
                        // text only when the unit-test marker is present in the context.
                        if (ContextItems.ObjectByName("weldaVo.UnitTest") != null)
                        {
                            if (!string.IsNullOrEmpty((string)(ContextItems.ObjectByName("weldaVo.DefaultLinkText"))))
                            {
                                file.LinkDisplayText = (string)ContextItems.ObjectByName("weldaVo.DefaultLinkText");
                            }
                        }
                        BaseOfficeAppPatcher.InsertHyperLink(Application, g_objWSExtensibility, file, wsFilesHandler.AttemptFileOperation);
                    }
                }
                else if (wsFilesHandler.AttemptFileOperation == IWEnumAttemptFileOperation.WAddinInsertAsFigureAttemptOp ||
                    wsFilesHandler.AttemptFileOperation == IWEnumAttemptFileOperation.IW_ATTEMPT_FILE_INSERTPICTURE_ASNORMAL ||
                    wsFilesHandler.AttemptFileOperation == IWEnumAttemptFileOperation.WAddinInsertAsAppendixAttemptOp)
                {
                    // note here that each file may have only one figure to insert, 
                    IWAddinFiles files = wsFilesHandler.SelectedFiles;
                    for (int i = 0; i < files.Count; i++)
                    {
                        IWAddinFile file = files.ItemByIndex(i);
                        BaseOfficeAppPatcher.InsertPicture(Application, file, wsFilesHandler.AttemptFileOperation);
                        MonitorFiles2Close(file);
                    }
                }
                // Only compare and combine produce a result document; the other branches leave
                // this null and no caption is updated.
                if (postExOfficeDocument != null)
                {
                    // Now update or create a window caption, if any.
                    // Still some doubts about in an unSaved Doc, if the
                    // wTitle is always the active Document caption.
                    string title = BaseOfficeAppPatcher.GetDocumentFullName(Application, WOptions, postExOfficeDocument);
                    UpdateWindowCaption(postExOfficeDocument, title);
                    // The result document is a COM object, so it is released after the caption is
                    // set to avoid holding a reference to it.
                    ComUtil.ComRelease(postExOfficeDocument);
                }
            }
        }

        private void Check4ExistingDocumentPreCompare(IWAddinBaseInterface wsFilesHandler, IWAddinCompareOptions options)
        {
            if (wsFilesHandler == null || options == null)
            {
                return;
            }
            bool isRevisedDocument2BeAdd2OpenedFiles = false;
            bool isOriginalDocument2BeAdd2OpenedFiles = false;
            // With both destinations, both documents are registered. With original as destination,
            // only the revised one is registered. Any other destination registers only the
            // original. The registered set is the opposite of the destination side.
            if (options.destination == WordCompareDestination.wdCompareDestinationBoth)
            {
                isRevisedDocument2BeAdd2OpenedFiles = isOriginalDocument2BeAdd2OpenedFiles = true;
            }
            else if (options.destination == WordCompareDestination.wdCompareDestinationOriginal)
            {
                isRevisedDocument2BeAdd2OpenedFiles = true;
            }
            else
            {
                isOriginalDocument2BeAdd2OpenedFiles = true;
            }
            if (isRevisedDocument2BeAdd2OpenedFiles)
            {
                Add2OpenedFiles(options.RevisedDocument);
            }
            if (isOriginalDocument2BeAdd2OpenedFiles)
            {
                Add2OpenedFiles(options.OriginalDocument);
            }
            var revisedDoc = options.RevisedDocument?.WDocument;
            if (revisedDoc != null)
            {
                var originalDoc = options.OriginalDocument?.WDocument;
                if (originalDoc != null)
                {
                    // Comparing two versions of the same document number turns off version
                    // prompts.
                    if (revisedDoc.DocNum == originalDoc.DocNum)
                    {
                        wsFilesHandler.ContextItems.Add("weldaVo.NoVersionPrompts", true);
                    }
                }
            }
        }

        /// <summary>
        /// Browse Server interfaces.
        /// It's only recognized by the server version of the application. 
        /// It's a way for applications to request WAddin to show their documents 
        /// using Server windows instead of regular save dialogs.
        /// canceled flag should be returned as true whenever the command as 
        /// implemented failed.
        /// Only Canceled flag and _RETURN flag being returned means control return 
        /// to the caller command (to cancel WeldaVo generated operation)
        /// </summary>
        private bool IsWSFileHandler(IWAddinBaseInterface baseObject, string fileName, out IWAddinFile returnAddinFile, ref bool Canceled)
        {
            bool bReturn = false;
            returnAddinFile = null;
            IWAddinFileHandler fileHandler = baseObject as IWAddinFileHandler;
            if (fileHandler != null)
            {
                bReturn = true;
                // Operations outside this list need a document that can be saved; if saving is not
                // allowed the handler is recognised, returns true and never runs.
                if (fileHandler.AttemptFileOperation != IWEnumAttemptFileOperation.IW_ATTEMPT_OPERATION_NONE &&
                    fileHandler.AttemptFileOperation != IWEnumAttemptFileOperation.WAddinNotifyForProperties &&
                    fileHandler.AttemptFileOperation != IWEnumAttemptFileOperation.WAddinReplaceStationery &&
                    fileHandler.AttemptFileOperation != IWEnumAttemptFileOperation.WAddinNotifyFileEncrypting &&
                    fileHandler.AttemptFileOperation != IWEnumAttemptFileOperation.WAddinNotifyFileDecrypting &&
                    fileHandler.AttemptFileOperation != IWEnumAttemptFileOperation.WAddinOpenDocumentAttemptOp &&
                    !BaseOfficeAppPatcher.IsSaveAllowed(Application))
                {
                    Log.Debug("return:interface is true, but there is no opened document.");
                    return bReturn;
                }

                try
                {
                    returnAddinFile = fileHandler.ActiveFile;
                    // there are some cases (e.g., new in PPT) that the result returned does not include the original
                    // application object (e.g., PPT Presentation) because we could not use the method GetActiveDocument4WAddinFile to acquire
                    // application object by name.
                    if (returnAddinFile == null || string.IsNullOrEmpty(returnAddinFile.FullName))
                    {
                        returnAddinFile = GetOrAddWAddinFile(null, fileName);
                    }
                    fileHandler.ActiveFile = returnAddinFile; // activeFile can be null
                    if (!fileHandler.Enabled)
                    {
                        Log.Debug(String.Format("return : interface is true, but command {0} is disabled", baseObject.Name));
                        Canceled = true;
                    }
                    else
                    {
                        // Only handlers that implement this toggle get the open callback and the
                        // synchronisation context; other handlers run without them.
                        IWAddinNgcToggle ngcToggle = fileHandler as IWAddinNgcToggle;
                        if(ngcToggle != null)
                        {
                            ngcToggle.Open = OpenFromWorkSiteWithoutUI;
                            ngcToggle.SyncContext = _syncContext;
                        }

                        Canceled = false;
                        fileHandler.Execute();
                        // After success the caller gets the handler's ActiveFile, which may differ
                        // from the file passed in because the command can replace it.
                        if (fileHandler.CommandExecuteStatus == IWCommandExecuteStatus.Completed)
                        {
                            // if the command may result in changing / adding target file object, 
                            // the user of the addin should update the original object
                            returnAddinFile = fileHandler.ActiveFile;
                        }
                        else if (fileHandler.CommandExecuteStatus == IWCommandExecuteStatus.Failed)
                        {
                            // Canceled is left as set earlier so the caller can still post-process
                            // a failed command; a true return is all it needs to check.
                            Log.Debug(String.Format("return : interface is true, but command {0} failed", baseObject.Name));
                            // should not set canceled to true here because we must return bReturn, and that's all the caller
                            // needs to check.  Otherwise if canceled is set to true, then we won't know if the command actually did
                            // something else after that we need to post-process (like wsProp)
                        }
                    }
                }
                catch (Exception ex)
                {
                    WProdCloudLog.PublishException(ExceptionType.Warning, ex);
                    string errMsg = string.Format(LocalizableResources.ERROR_FILEHANDLER, fileHandler.Name);
                    using (new EnableThemingInScope(true))
                    {
                        iwErrorBox.Show(errMsg, ex);
                    }
                }
            }

            return bReturn;
        }

        /// <summary>
        /// Check for interfaces involving WSInsertFooter.
        /// </summary>
        private bool IsWSInsertFooter(IWAddinBaseInterface baseObject, ref bool Canceled, ref bool cancelDefault)
        {
            Log.TraceEnter();
            bool bReturn = false;
            IWAddinFooter footerHandler = baseObject as IWAddinFooter;
            if (footerHandler != null)
            {
                bReturn = true;
                // the command execution will always include a potential write operation to the target document.
                // graceful exit if there is no opened document in the root.
                IWAddinFile activeFile = null;
                try
                {
                    // Footer insertion always writes to a document, so with no open document it
                    // exits gracefully and still reports the interface as handled.
                    if (BaseOfficeAppPatcher.GetDocumentCount(Application, false, true) == 0)
                    {
                        Log.TraceExit(string.Format("{0}: interface is true, but there is no opened document", bReturn));
                        return bReturn;
                    }
                    activeFile = footerHandler.ActiveFile;
                    if (activeFile == null)
                    {
                        GetActiveDocument4WAddinFile(this.WOptions, ref activeFile, false);
                        footerHandler.ActiveFile = activeFile; // activeFile can be null
                    }

                    if (!footerHandler.Enabled)
                    {
                        cancelDefault = false;
                    }
                    else
                    {
                        cancelDefault = true;
                        Canceled = false;
                        footerHandler.Execute();

                        if (footerHandler.CommandExecuteStatus == IWCommandExecuteStatus.Completed)
                        {
                            // The footer is applied only when the file still carries an Office
                            // object; a successful run without one changes nothing.
                            if (footerHandler.ActiveFile?.Object != null)
                            {
                                // A subscriber may cancel here, and that result overwrites the
                                // Canceled value set before Execute.
                                NotifyOnInsertFooter(activeFile, EventOrigin.FooterUpdateRequestFromWeldaVo, out Canceled);
                                if (!Canceled)
                                {
                                    // The wrapper is disposed at the end of the using block, so it
                                    // lives only for the footer insert and the edit.
                                    using (IWOfficeDocument officeDocument = WOfficeDocumentFactory.CreateOfficeDocument(footerHandler.ActiveFile.Object, Application))
                                    {
                                        if (officeDocument != null)
                                        {
                                            Log.Debug("Going to change footer");
                                            officeDocument.InsertOrUpdateFooter(footerHandler.FooterString, false);
                                            officeDocument.EditFooter();
                                        }
                                    }
                                }
                                else
                                {
                                    Log.Info("Footer update canceled by third party plug-in in OnInsertFooter event");
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    WProdCloudLog.PublishException(ExceptionType.Warning, ex);
                    string errMsg = string.Format(LocalizableResources.ERROR_FILEHANDLER, footerHandler.Name);
                    using (new EnableThemingInScope(true))
                    {
                        iwErrorBox.Show(errMsg, ex);
                    }
                }
                finally
                {
                    (activeFile as IWAddinFileCache)?.Dispose();
                }
            }

            Log.TraceExit(string.Format("{0}", bReturn));
            return bReturn;
        }

        /// <summary>
        /// Handle insert field with unprivileged field id.
        /// </summary>
        private bool HandleInsertField(string ribbonID)
        {
            bool returnValue = false;
            // Any ID with this prefix is claimed as handled and returns true, even when no file or
            // document is found and nothing is inserted.
            if (ribbonID.StartsWith("weldaVo.Field."))
            {
                returnValue = true;
                IWAddinFile addinFile = GetOrAddWAddinFile(null, string.Empty, true);
                if (addinFile != null)
                {
                    IWOfficeDocument officeDocument = (addinFile as IWAddinFileCache).CachedOfficeDocument;
                    if (officeDocument != null)
                    {
                        IWWordDocument wordDocument = officeDocument as IWWordDocument;
                        // The part after the prefix must match a WSProfileAttributeID name; for
                        // example "weldaVo.Field.X" is converted from "X".
                        WSProfileAttributeID wsAttributeID =
                          MiscUtility.ToEnum<WSProfileAttributeID>(ribbonID.Replace("weldaVo.Field.", ""));
                        wordDocument.InsertCustomDocumentPropertyInFooter(wsAttributeID, addinFile.WDocument);
                        (addinFile as IWAddinFileCache).DisposeCachedOfficeDocument();
                    }
                }
            }
            return returnValue;
        }

        private void SetCmdCommonProperties(ref IWAddinBaseInterface3 baseObject, bool getOptions = true, bool getCachedOptions = false)
        {
            if (baseObject != null)
            {
                // The CommandExecuteStatus is used in the PostExecute method,
                // it must be initialized in each command.
                baseObject.CommandExecuteStatus = IWCommandExecuteStatus.None;
                // Set ApplicationReference
                baseObject.IntegratedApplication = OfficeApplication;
                // Also no need to set the application object for some non-Office commands,
                // but still no harm to set it.
                baseObject.ApplicationObject = Application;
                baseObject.ApplicationName = _APPLICATION_NAME;
                // make sure call IWCommand interface immediately before execute
                baseObject.ContextItems = ContextItems;

                if (getOptions)
                {
                    // The cached options are used only when asked for; otherwise the server
                    // options are fetched again on every call.
                    if (getCachedOptions)
                    {
                        baseObject.Options = optionsCache.Options;
                    }
                    else
                    {
                        baseObject.Options = ServerMgr.Options; // set every time just in case
                    }
                }

                // Initialize runs after all properties are assigned, so it sees the application,
                // context and options of this run.
                baseObject.Initialize(ContextItems);
                baseObject.HelpFile = "Work_for_Office.html";
            }
        }

        #region Reset Interface Properties
        /// <summary>
        /// The reset methods clear per-run state so a reused command object does not carry over
        /// files, names or settings into its next execution. Each one does nothing if the object
        /// does not implement its interface.
        /// </summary>
        internal static void ResetCloseFileProperties(ref IWAddinBaseInterface3 baseObject)
        {
            IWAddinCloseFile closeFileHandler = baseObject as IWAddinCloseFile;
            if (closeFileHandler != null)
            {
                closeFileHandler.ActiveFile = null;
                closeFileHandler.FileName = null;
                closeFileHandler.FileSaveDisposition = IWEnumSaveDisposition.WNeutralSave;
                closeFileHandler.ReturnWDocument = null;
            }
        }

        private static void ResetSaveFileProperties(ref IWAddinBaseInterface3 baseObject)
        {
            IWAddinSaveDocument saveDocumentHandler = baseObject as IWAddinSaveDocument;
            if (saveDocumentHandler != null)
            {
                saveDocumentHandler.FileLockOption = IWEnumFileLockOption.WNoCheckout;
                saveDocumentHandler.NativeSaveAsTypeIndex = 0;
                saveDocumentHandler.NativeSaveAsTypeExtensions = null;
                saveDocumentHandler.NativeFileType = string.Empty;
                saveDocumentHandler.NativeSaveAsTypes = null;
                saveDocumentHandler.VirtualDocument = null;
                saveDocumentHandler.EnableSaveAsTypeSelection = false;
                saveDocumentHandler.UseFileNameAsDescription = false;
            }
        }

        private static void ResetCompareFileProperties(ref IWAddinBaseInterface3 baseObject)
        {
             IWAddinCompareOptions compareFileHandler = baseObject as IWAddinCompareOptions;
            if (compareFileHandler != null)
            {
                compareFileHandler.OriginalDocument = null;
                compareFileHandler.RevisedDocument = null;
            }
        }

        private static void ResetAddinFileHandler(ref IWAddinBaseInterface3 baseObject)
        {
            IWAddinFileHandler addinFileHandlerObject = baseObject as IWAddinFileHandler;
            if (addinFileHandlerObject != null)
            {
                addinFileHandlerObject.ActiveFile = null;
            }
        }

        private static void ResetAddinFilesHandler(ref IWAddinBaseInterface3 baseObject)
        {
            IWAddinFilesHandler addinFilesHandlerObject = baseObject as IWAddinFilesHandler;
            if (addinFilesHandlerObject != null)
            {
                addinFilesHandlerObject.ActiveFile = null;
            }
        }

        private static void ResetFooterHandler(ref IWAddinBaseInterface3 baseObject)
        {
            IWAddinFooter wsFooterObject = baseObject as IWAddinFooter;
            if (wsFooterObject != null)
            {
                wsFooterObject.ActiveFile = null;
                wsFooterObject.FooterString = string.Empty;
            }
        }

        private static void ResetAddinSavenSync(ref IWAddinBaseInterface3 baseObject)
        {
            IWAddinSavenSync wsSavenSyncObject = baseObject as IWAddinSavenSync;
            if (wsSavenSyncObject != null)
            {
                wsSavenSyncObject.ActiveFile = null;
                wsSavenSyncObject.FileName = string.Empty;
                wsSavenSyncObject.ReturnWDocument = null;
            }
        }
        #endregion Reset Interface Properties

        /// <summary>
        /// Handle IWAddinBaseInterface3 and not care about its sub-interface.
        /// No way to detect the special ones which also inherit IWAddinFileHandler (e.g., InsertPicturesRibbon)
        /// </summary>
        private bool HandleBaseInterface(IWAddinBaseInterface3 baseObject, ref bool Cancel, ref bool CancelDefault)
        {
            bool returnValue = false;
            // SetBaseInterface may replace the object or set it to null; a null result means
            // nothing was handled and the method returns false.
            SetBaseInterface(ref baseObject);
            if (baseObject == null)
            {
                return false;
            }

            if (!baseObject.Enabled)
            {
                CancelDefault = false;
            }
            else
            {
                CancelDefault = true;
                Cancel = false;
                IWEnumCallbackStatusType res = IWEnumCallbackStatusType.Continue;
                object UI = null;
                // Unlike the files handler, a cancellation result from subscribers is not checked
                // here; Execute always runs once the command is enabled.
                g_objWSExtensibility?.Fire_CommandPreExecute(baseObject, ref UI, ref res);

                baseObject.Execute();
                if (baseObject.CommandExecuteStatus == IWCommandExecuteStatus.Completed)
                {
                    // A successful command blocks the built-in Office operation.
                    _bEnableInvokeBuildInOp = false;
                }
                else if (baseObject.CommandExecuteStatus == IWCommandExecuteStatus.Cancelled)
                {
                    Cancel = true;
                }
                // The global cache is updated after every executed command, whatever its status.
                UpdateGlobalCache(baseObject);
                returnValue = true;
            }
            Log.Debug(string.Format("command : {0} return : {1}", baseObject.Name, returnValue ? "true" : "false"));
            return returnValue;
        }

        private void BaseObject_ExecuteFailed(object sender, WCommandExceptionCallbackEventArgs e)
        {
            if (e == null)
            {
                return;
            }
            var res = e.CommandCallbackStatus;
            object UI = e.UI;
            // The status and UI from the event are copied into locals so they can be passed by
            // ref; any changes subscribers make are not written back to the event args.
            g_objWSExtensibility.Fire_CommandPostExecuteFailed(sender as IWAddinBaseInterface, e.Error, ref UI, ref res);
            Log.Debug(String.Format("{0} failed", (sender as IWAddinBaseInterface).Name));
        }

        private void BaseObject_ExecuteSucceeded(object sender, WCommandCallbackEventArgs e)
        {
            if (e == null)
            {
                return;
            }
            var res = e.CommandCallbackStatus;
            var cmdList = e.TaskList;
            var taskConfigFile = e.TaskConfigFile;
            var taskCommand = e.TaskCommand;
            // Only one post-execute form is fired. A non-empty task list is chosen first, then a
            // task config file, then a task command, and a plain notification is sent when none of
            // these is set.
            if (cmdList != null && cmdList.Count > 0)
            {
                g_objWSExtensibility.Fire_CommandPostExecuteSucceeded(sender as IWAddinBaseInterface, ref res, out cmdList);
                Log.Debug(String.Format("{0} succeeded and cmdList count is {1}", (sender as IWAddinBaseInterface).Name, cmdList.Count));
            }
            else if(!string.IsNullOrEmpty(taskConfigFile))
            {
                g_objWSExtensibility.Fire_CommandPostExecuteSucceeded(sender as IWAddinBaseInterface, ref res, out taskConfigFile);
                Log.Debug(String.Format("{0} succeeded and taskConfigFile is {1}", (sender as IWAddinBaseInterface).Name, taskConfigFile));
            }
            else if(taskCommand != null)
            {
                g_objWSExtensibility.Fire_CommandPostExecuteSucceeded(sender as IWAddinBaseInterface, ref res, out taskCommand);
                Log.Debug(String.Format("{0} succeeded and taskCommand is {1}", (sender as IWAddinBaseInterface).Name, taskCommand.Name));
            }
            else
            {
                g_objWSExtensibility.Fire_CommandPostExecuteSucceeded(sender as IWAddinBaseInterface, ref res);
                Log.Debug(String.Format("{0} succeeded", (sender as IWAddinBaseInterface).Name));
            }
        }
        #endregion
    }
}
