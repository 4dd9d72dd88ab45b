/*
 * Rechecks messages left queued in the filer search folder of each Exchange store and marks each
 * one as filed or as an error. Invoke logs on to MAPI through the Scheduler and walks the
 * session's stores, and ProcessMessages takes a batch of queued messages per store and passes each
 * to ProcessItem. ProcessItem reads the message's filing tasks from SuggestionDb, leaves messages
 * whose tasks are still open, asks the server whether the filing document exists and then calls
 * MarkMessageBasedOnTasks or MarkOrphanMessage. Folder paths are taken from the message first,
 * then from SuggestionDb, then from the server.
 */
using weldaVo.Utilities;
using Interop.MIVONOR;
using System;
using seldeRel;
using weldaVo.iwObjects;
using dalveMex;
using iManEMMCommonObjects;
using weldaVo.IWInterfaces;

namespace iwWCS
{
    /// <summary>
    /// Service that reconciles messages that were processed with error to determine if they were actually filed or not.
    /// </summary>
    public class ReconciliationService
    {
        /// <summary>
        /// Fallback used when the configured batch size is zero or negative.
        /// </summary>
        private const int DEFAULT_BATCH_SIZE = 200;

        /// <summary>
        /// All members are static; the protected constructor lets only derived types create
        /// instances.
        /// </summary>
        protected ReconciliationService()
        {
           
        }

        public static bool Invoke()
        {
            // Set to false only when the shutdown check breaks the store loop; a failed MAPI
            // logon, a null session or a caught exception still return true, and
            // ReconciliationAgent then records a completion time.
            var completed = true;

            try
            {
                if(Scheduler.Instance.MAPILogon())
                {
                    IMAPIExSession session = Scheduler.Instance.m_MXSession;

                    var stores = session == null ? null : MAPICollection<MAPIExStore>.Create(session.Stores);

                    if (stores != null)
                    {
                        foreach (var store in stores)
                        {
                            // Added this check here to react quickly on shutdown event.
                            //  Breaking loop as we do not want to start processing on another store.
                            if (Scheduler.Instance.IsOutlookShutdownEventRaised())
                            {
                                completed = false;
                                break;
                            }

                            // Non-Exchange stores are skipped.
                            if (store.IsExchangeStore())
                            {
                                ProcessMessages(store);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An exception ends the walk over the remaining stores; it is published and not
                // rethrown.
                WProdCloudLog.PublishException(ExceptionType.Error, e, e.Message);
            }

            return completed;
        }

        protected static void ProcessMessages(MAPIExStore store)
        {
            Log.Info(@"Reconciliation processing store " + store.EntryId);

            // The queued search folder is the one tied to SuggestionDb's database GUID; if there
            // is none, this store has nothing to reconcile.
            IMAPIExFolder searchFolder = SearchFolderHandler.GetQueuedSearchFolderWithDatabaseGUID(store, SuggestionDb.DatabaseGUID);
            if (searchFolder!= null)
            {
                Log.Debug(@"Reconciliation got search folder");
                
                // Get a batch of queued messages from the search folder
                var messages = MAPICollection<MAPIExMessage>.Create(searchFolder.GetItemsFromInboxFilerSearchFolder(ReconciliationBatchSize));
                Log.Debug(@"Reconciliation - messages found = " + messages.Count);

                foreach (var oMessage in messages)
                {
                    // Check for service command and fire exit event if so
                    if (Scheduler.Instance.IsOutlookShutdownEventRaised())
                    {
                        break;
                    }

                    ProcessItem(oMessage);
                    // Each message is detached after it is processed; a shutdown stops the loop
                    // before the next message.
                    oMessage.Detach();
                }

                searchFolder.Detach();
            }
        }

        /// <summary>
        /// Example: a configured value of 0 or -5 gives 200, and a value of 50 gives 50.
        /// </summary>
        protected static int ReconciliationBatchSize => ConfigFileReader.ReconciliationBatchSize <= 0 ? DEFAULT_BATCH_SIZE : ConfigFileReader.ReconciliationBatchSize;

        protected static void MarkMessageBasedOnTasks(MAPIExMessage oMessage, IFilingTasks tasks, bool isFiled)
        {
            try
            {
                // Only the most recently requested task decides the outcome.
                var latestTask = tasks.GetLatestTaskByRequestTime();
                if (latestTask != null)
                {
                    Log.Debug($@"Reconciliation - last task id = {latestTask.TaskID}, FilingDocumentID = {latestTask.FilingDocumentID ?? @"null"}");
                }
                else
                {
                    Log.Warn(@"Reconciliation - last task is null");
                }

                // The message's own FilingDocumentID is used first, and the task's only when the
                // message's is null or empty.
                var sFilingDocumentID = string.IsNullOrEmpty(oMessage?.FilingDocumentID) ? latestTask?.FilingDocumentID : oMessage?.FilingDocumentID;

                // Having a document ID is enough to treat the message as filed; for example, a
                // message with no ID whose latest task carries one becomes filed even though
                // TryCheckIfFiled returned false.
                isFiled = isFiled || !string.IsNullOrEmpty(sFilingDocumentID);

                Log.Debug($@"Reconciliation - Mark Message based on tasks, isFiled = {isFiled}" );

                // All of these must hold; the folder-path lookup comes last, so the SuggestionDb
                // or server lookups run only when the other checks pass. Otherwise the orphan path
                // runs, which also requires HasFilingInfo before marking the message as filed.
                if (isFiled && latestTask != null 
                    && latestTask.IsDone() 
                    && !string.IsNullOrEmpty(latestTask.LocationMoniker) 
                    && !string.IsNullOrEmpty(sFilingDocumentID) 
                    && TryGetFolderPathFromTaskOrMessage(latestTask, oMessage, out var sFolderPath))
                {
                    Log.Debug("Reconciliation - marking message as filed");

                    MarkAsFiledHandler.MarkMessageAsFiled(oMessage, sFilingDocumentID, latestTask.LocationMoniker, sFolderPath);
                }
                else
                {
                    MarkOrphanMessage(oMessage, isFiled);
                }
            }
            catch (Exception e)
            {
                // A failure is logged as a warning and the message is left unmarked;
                // ProcessMessages goes on to the next one.
                Log.Warn("Reconciliation - Error marking message based on tasks", e);
            }

        }

        protected static bool TryGetFolderPathFromTaskOrMessage(IFilingTask task, MAPIExMessage oMessage, out string sFolderPath)
        {
            sFolderPath = null;

            // A null message gives false even when the task has a location.
            if (oMessage != null)
            {
                if (!string.IsNullOrEmpty(oMessage?.FilingFolder))
                {
                    sFolderPath = oMessage.FilingFolder;
                }
                else if( !string.IsNullOrEmpty( task?.LocationMoniker ) &&  !TryGetFolderPathFromSuggestionDB(task.LocationMoniker, out sFolderPath ) )
                {
                    // Reached when the message has no filing folder, the task has a moniker and
                    // SuggestionDb returned no path; the server is asked last and needs the task's
                    // database.
                    if( !string.IsNullOrEmpty( task?.Database ) )
                    {
                        sFolderPath = GetFolderPathFromServer(task.Database, task.LocationMoniker);
                    }
                }
            }

            return !string.IsNullOrEmpty(sFolderPath);
        }

        protected static bool TryGetFolderPathFromSuggestionDB(string sMoniker, out string sFolderPath)
        {
            //  Get folder path from SuggestionDB 
            sFolderPath = !string.IsNullOrEmpty(sMoniker) ? SuggestionDb.GetFolderPath(sMoniker) : null;
            return !string.IsNullOrEmpty(sFolderPath);
        }

        protected static string GetFolderPathFromServer( string sDatabase, string sMoniker)
        {
            //  Get folder path from server 
            string sFolderPath = null;

            // Both values are required; the path comes from the folder object returned by the
            // server's REST folder agent.
            if (!string.IsNullOrEmpty(sDatabase) && !string.IsNullOrEmpty(sMoniker) && TryGetFolderFromServer(sDatabase, sMoniker, out IWFolder folder))
            {
                sFolderPath = folder.GetFolderPath();
            }

            return sFolderPath;
        }

        protected static bool TryGetFolderFromServer(string sDatabase, string sMoniker, out IWFolder folder)
        {
            folder = null;

            try
            {
                if (!string.IsNullOrEmpty(sDatabase) &&
                    !string.IsNullOrEmpty(sMoniker) &&
                    TryGetAssociatedServer(sMoniker, out IWWeldaVoServer server))
                {
                    // The server is picked from the moniker through ConnectionMgr; a missing
                    // RestAgency or FolderAgent leaves the folder null.
                    folder = server.RestAgency?.FolderAgent?.GetFolder(sDatabase, sMoniker);
                }
            }
            catch (Exception e)
            {
                // The exception is published and the folder stays null, so false is returned.
                WProdCloudLog.PublishException(ExceptionType.Error, e, e.Message);
            }

            return folder != null;
        }

        protected static bool TryGetDocument(IWWeldaVoServer server, string sDocId, out bool bFound)
        {
            bool bRval = false;
            bFound = false;

            if (!string.IsNullOrEmpty(sDocId))
            {
                var docAgent = server?.RestAgency?.DocumentAgent;
                var document = docAgent?.GetDocument(WObject.FromID(sDocId));

                bFound = document != null;

                // The return value says whether the lookup result can be relied on: there must be
                // a document agent and, if it exposes IWRestAgentStatus, its last code must not be
                // 504. Example: no document with code 504 gives false, so the message stays
                // queued; no document with any other code gives true with bFound false.
                bRval = docAgent != null && (!(docAgent is IWRestAgentStatus oStatus) || oStatus.LastReturnCode!= 504);
            }

            return bRval;
        }

        protected static bool TryCheckIfFiled(MAPIExMessage oMessage, out bool isFiled)
        {
            bool bCanContinue = false;
            isFiled = false;

            string sFilingDocumentId = oMessage?.FilingDocumentID;

            if (string.IsNullOrEmpty(sFilingDocumentId))
            {
                // No filing document ID: processing continues with isFiled false.
                return true;
            }

            if (!TryGetAssociatedServer(sFilingDocumentId, out IWWeldaVoServer server))
            {
                // No server known for this ID: processing continues as not filed.
                return true;
            }

            if (server.IsConnectedAndReachable())
            {
                bCanContinue = TryGetDocument(server, sFilingDocumentId, out bool bFound);
                if (bCanContinue)
                {
                    isFiled = bFound;
                }
                else
                {
                    Log.Warn($@"Document {sFilingDocumentId} not found");
                }
            }
            else
            {
                Log.Warn($@"Server is not reachable");
            }

            return bCanContinue;
        }
        
        protected static bool TryGetAssociatedServer(string sObjectId, out IWWeldaVoServer server)
        {
            // The server is looked up from the object ID itself, which is how both document IDs
            // and folder monikers are resolved.
            server = !string.IsNullOrEmpty(sObjectId) ? ConnectionMgr.GetServerByID(sObjectId) : null;
            return server != null;
        }

        protected static void ProcessItem(MAPIExMessage oMessage)
        {
            Log.Debug(@"Reconciliation - ProcessItem " + oMessage?.Subject);

            IFilingTasks tasks = null;

            if (oMessage != null)
            {
                if (!string.IsNullOrEmpty(oMessage.EntryId) && !string.IsNullOrEmpty(oMessage.SearchKey))
                {
                    // Both EntryId and SearchKey must be present; at most 100 tasks are read.
                    tasks = SuggestionDb.SelectTasksByEntryIdOrSearchKey(oMessage.EntryId, oMessage.SearchKey, 100);
                }

                // While any task is still open the message is left in the queue for a later run.
                if (tasks != null && !tasks.AllTasksCompletedOrExpired())
                {
                    return;
                }

                // The server is asked whether the message's document exists; when it cannot tell
                // (not reachable, 504) the message stays queued for a later run.
                if (!TryCheckIfFiled(oMessage, out bool isFiled))
                {
                    return;
                }

                if (string.IsNullOrEmpty(oMessage.FilingDocumentID))
                {
                    Log.Warn(@"Reconciliation - Message has no filing document ID");
                }

                if (tasks == null || tasks.Count == 0 )
                {
                    Log.Debug(@"Reconciliation - No tasks found, mark message as orphan");

                    // With no task to consult, the server's answer alone decides, together with
                    // the filing info on the message.
                    MarkOrphanMessage(oMessage, isFiled);
                }
                else
                {
                    Log.Debug("Reconciliation - All tasks completed or expired");

                    MarkMessageBasedOnTasks(oMessage, tasks, isFiled);
                }
            }
        }

     

        protected static void MarkOrphanMessage(MAPIExMessage oMessage, bool isFiled)
        {
            if (oMessage != null)
            {
                // Marked as filed only when isFiled is true and the message carries filing info;
                // otherwise it is marked as an error, and the error text includes its EntryId.
                if (isFiled && oMessage.HasFilingInfo())
                {
                    Log.Debug(@"Reconciliation - Message is confirmed filed - marking as filed.");
                    MarkAsFiledHandler.MarkMessageAsFiled(oMessage);
                }
                else
                {
                    var sErrMessage = @"Reconciliation - Message could not be confirmed filed - marking as error, " + oMessage.EntryId;
                    Log.Debug(sErrMessage + ", subj: '" + oMessage.Subject + "'");
                    MarkAsErrorHandler.MarkMessageAsError(oMessage, string.Empty, sErrMessage );
                }
            }
        }

        public static bool IsServiceEnabled()
        {
            // Both flags are required; Program's IsWCSEnabled and ReconciliationAgent.Start rely
            // on this check.
            return ConfigFileReader.EnableReconciliation && ConfigFileReader.UseClientSideFiling;
        }

    }
}
