/*
 * Opens MAPI messages by entry ID and store ID through a session and wraps each one in a
 * MapiMessageWrapper. One store handle is cached between calls, so opening many messages from the
 * same store reuses that open store. Asking for a different store ID detaches the old store before
 * the new one is opened. Callers create an instance through GetInstance, call OpenMessage as often
 * as needed, and then Dispose it to detach the cached store; otherwise the finalizer detaches it.
 */
using dalveMex;
using Interop.MIVONOR;
using weldaVo.iwObjects;
using System;
using weldaVo.Utilities;

namespace seldeRel
{
    public class MapiMessageRetriever : IDisposable
    {
        private readonly IMAPIExSession m_oMXSession;
        /// <summary>
        /// Shared by every OpenMessage call on this instance. It is replaced whenever a different
        /// store ID is requested, and detached on Dispose or on finalization.
        /// </summary>
        private IMAPIExStore oCachedStore = null;           // cached store for faster open message

        #region Constructors

        protected MapiMessageRetriever(IMAPIExSession oMXSession)
        {
            m_oMXSession = oMXSession;
        }

        #endregion

        /// <summary>
        ///  Releases unmanaged resources and performs other cleanup operations before the <see cref="MapiMessageRetriever"/> is reclaimed by garbage collection.
        /// </summary>
        ~MapiMessageRetriever()
        {
            oCachedStore?.SafeDetach();
        }
        #region Public Methods

        public static MapiMessageRetriever GetInstance(IMAPIExSession oMXSession)
        {
            return new MapiMessageRetriever(oMXSession);
        }

        /// <summary>
        /// Returns null when the store can't be opened, or when the open fails and no folder ID was
        /// given.
        /// </summary>
        private MAPIExMessage GetMapiMessage(string sEntryID, string sStoreID, MessageRetrievalMode mode, string folderid)
        {
            MAPIExMessage oMessage = null;

            try
            {
                IMAPIExStore oMessageStore = GetStore(sStoreID);
                if (oMessageStore != null)
                {
                    if (mode == MessageRetrievalMode.Online)
                    {
                        oMessage = oMessageStore.OpenMessageFromOnline(sEntryID);
                    }
                    else
                    {
                        oMessage = oMessageStore.OpenMessage(sEntryID);
                    }
                }
            }
            catch (Exception exp)
            {
                Log.Debug("An exception catched. Ignore it", exp);
                // When the first open throws and a folder ID is known, the folder is opened before
                // the retry. The retry passes a null folder ID, so it can't recurse a second time.
                // Any failure to detach the folder afterwards is ignored.
                if (!string.IsNullOrEmpty(folderid))
                {
                    Log.Debug("Item may be in Auto-Expanded Archive - Attempting secondary open");
                    var folder = GetStore(sStoreID).OpenFolder(folderid);
                    oMessage = GetMapiMessage(sEntryID, sStoreID, mode, null);
                    try
                    {
                        folder.Detach();
                    }
                    catch { }
                }
            }
            return oMessage;
        }

        public MapiMessageWrapper OpenMessage(string sEntryID, string sStoreID, string folderid)
        {
            return OpenMessage(sEntryID, sStoreID, MessageRetrievalMode.Default, folderid);
        }

        public MapiMessageWrapper OpenMessage(string sEntryID, string sStoreID, MessageRetrievalMode mode, string folderid)
        {
            MAPIExMessage message = GetMapiMessage(sEntryID, sStoreID, mode, folderid);
            if (message == null) return null;

            return MapiMessageWrapper.GetInstance(message);
        }

        #endregion


        #region Private Methods

        private IMAPIExStore GetStore(string sStoreID)
        {
            // Example: store IDs A, A, B open A once, reuse it for the second call, then detach A
            // and open B. A null session leaves the cache null, so GetMapiMessage returns null.
            if (oCachedStore == null || oCachedStore.EntryId != sStoreID)
            {
                oCachedStore?.SafeDetach();
                oCachedStore = null;
                oCachedStore = m_oMXSession?.OpenStore(sStoreID);
            }
            return oCachedStore;
        }
        #endregion

        #region IDisposable Members
        private bool bDisposed = false;
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool bDisposing)
        {

            // Only the explicit Dispose path detaches the store here. bDisposed makes repeated
            // Dispose calls do nothing, and SuppressFinalize stops the finalizer from detaching
            // again.
            if (!this.bDisposed && bDisposing)
            {
                try
                {
                    oCachedStore?.SafeDetach();
                }
                catch { }
                bDisposed = true;
            }
        }
        #endregion
    }
}
