/*
 * Marks messages as queued, either one at a time or as a batch with a progress dialog, and
 * remembers what it has marked. MarkMessageAsQueued records entry IDs in lstMarkedAsQueued so that
 * later calls skip those messages, and the batch method skips entries already in that list. The
 * batch path opens every message through one MapiMessageRetriever, so items from the same store
 * share one cached store. It saves each item's earlier filing status and collects successfully
 * queued items in m_listItemsMarked. Both lists last as long as the handler and are never cleared.
 */
using IMan.Forms;
using weldaVo.Common.Properties;
using dalveMex;
using weldaVo.Utilities;
using weldaVo.iwObjects;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Interop.MIVONOR;
using Log = weldaVo.Utilities.Log;

namespace seldeRel
{
    public class MarkAsQueuedHandler
    {
        public bool UserCancelled { get; private set; }

        /// <summary>
        /// Filled only by MarkMessageAsQueued. The batch method reads this list to skip entries but
        /// does not add to it.
        /// </summary>
        protected readonly List<string> lstMarkedAsQueued = new List<string>();
        protected readonly List<ItemFilingInfo> m_listItemsMarked = new List<ItemFilingInfo>();
        public MarkAsQueuedHandler()
        {
        }

        /// <summary>
        /// List of items which were modified/changed during Mark as Queued.
        /// This list will be updated only when MarkMessagesAsQueued function is called.
        /// </summary>
        public List<ItemFilingInfo> MarkedItemsList
        {
            get
            {
                // Returns a copy, so callers can't change the handler's own list.
                return new List<ItemFilingInfo>(m_listItemsMarked);
            }
        }

        public static bool ShouldMarkAsQueuedBeforeFiling(bool IsExchangeOnlineMode)
        {
            // Returns true when the setting is Never, or when it is Online and
            // IsExchangeOnlineMode is false. Any other combination gives false.
            return ((ConfigFileReader.MarkAsQueuedBeforeFiling == MarkAsQueuedBeforeFilingTypes.Never) ||
                (ConfigFileReader.MarkAsQueuedBeforeFiling == MarkAsQueuedBeforeFilingTypes.Online && !IsExchangeOnlineMode)) ;
        }

        public bool MarkMessageAsQueued(MAPIExMessage oMessage, List<LocationInfo> listLocInfo)
        {
            var bIsMarked = false;
            try
            {
                // Skips null messages, entries already recorded, and messages already in the
                // queued class. The entry ID is recorded only if the marking succeeds.
                if ((null != oMessage) && (false == lstMarkedAsQueued.Contains(oMessage.EntryId)) && oMessage.MessageClass != "IPM.Note.WorkSite.Ems.Queued")
                {
                    var oEmail = MapiMessageWrapper.GetInstance(oMessage);
                    bIsMarked = oEmail.MarkAsQueued(listLocInfo);
                    if (bIsMarked)
                    {
                        lstMarkedAsQueued.Add(oEmail.EntryID);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Debug("Error marking message as queued", ex);
            }
            return bIsMarked;
        }
		
		public bool MarkMessagesAsQueued(IntPtr parentWnd, IMAPIExSession oMXSession, ArrayList arEntryIDs, List<LocationInfo> listLocInfo)
        {
            var bSucceed = true;

            try
            {
                using (ProgressDialog dlg = ProgressDialog.GetInstance().Show(parentWnd, LocalizableResources.txtFilingProgressQueuing, FilingProgress_Images.FilingProgressFiling))
                {
                    using (MapiMessageRetriever retriever = MapiMessageRetriever.GetInstance(oMXSession))
                    {
                        // i counts only the items actually processed, while n is the full list
                        // size. Skipped entries therefore leave the dialog short of n/n. For
                        // example, three items with the second skipped show 1/3 and then 2/3.
                        int i = 1, n = arEntryIDs.Count;
                        foreach (ItemFilingInfo itemInfo in arEntryIDs)
                        {
                            if (lstMarkedAsQueued.Contains(itemInfo.EntryId) == false)
                            {
                                MapiMessageWrapper oEmail = null;
                                try
                                {
                                    // The mode is read from settings for each item. Online mode
                                    // opens the message through OpenMessageFromOnline.
                                    MessageRetrievalMode openMode = WOptionsSettings.Filing.OpenMessageFromOnline ? MessageRetrievalMode.Online : MessageRetrievalMode.Default;
                                    Log.Debug($"Message retrieval mode: {openMode}");
                                    oEmail = retriever.OpenMessage(itemInfo.EntryId, itemInfo.StoreId, openMode, itemInfo.FolderId);
                                    if (oEmail != null)
                                    {
                                        // The status from before queuing is saved on the item, so
                                        // it can later be passed to RevertMessageIcon.
                                        itemInfo.OriginalFilingStatus = oEmail.GetFilingStatus();
                                        if (oEmail.MarkAsQueued(listLocInfo))
                                        {
                                            m_listItemsMarked.Add(itemInfo);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Access denied stops the whole batch and returns false. Any
                                    // other error skips only this item, and the loop continues.
                                    if (ex.HResult == -2147024891) // ERROR_ACCESS_DENIED
                                    {
                                        bSucceed = false;
                                        break;
                                    }
                                }
                                finally
                                {
                                    // Each message is detached after its attempt, including when
                                    // the attempt fails.
                                    oEmail?.SafeDetach();
                                }

                                dlg.UpdateProgressDialog(i, n);
                                // Closing the dialog stops the loop and returns false. Items
                                // already queued stay queued and remain in MarkedItemsList.
                                if (dlg.IsClosed)
                                {
                                    // User clicked Cancel (X)
                                    Log.Info("Cancelled, restore message class...");
                                    bSucceed = false;
                                    break;
                                }
                                i++;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Debug("Error marking message as queued", ex);
            }
            return bSucceed;
        }
    }
}
