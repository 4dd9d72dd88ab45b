/*
 * Provides batched retrieval of Outlook messages from a mapped MAPI folder. The abstract base
 * holds the folder, the configured batch size and the CollectionType and HasMoreItems state.
 * HasMoreItems starts true and tells callers whether another GetNextSet may return more.
 * UnFiledItemsMessageRetriever pages through items not yet filed to a given filing folder, keeping
 * a MAPI cursor between calls and detaching it on Dispose. RetryFilingItemsRetriever fetches items
 * marked for retry filing. Both cap each request at the smaller of the caller's maximum and the
 * batch size. Both set HasMoreItems only when a full batch comes back.
 */
using Interop.MIVONOR;
using weldaVo.Utilities;
using weldaVo.iwObjects;
using System;
using dalveMex;
using Log = weldaVo.Utilities.Log;

namespace iwWCS
{
    public abstract class MappedFolderMessageRetriever : IMappedFolderMessageRetriever, IDisposable
    {
        public abstract seldeRel.IMAPICollection<IMAPIExMessage> GetNextSet(int nMaxItemsToReturn);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool bDispose)
        {
        }

        /// <summary>
        /// A label for the kind of items a subclass returns. Each constructor shown sets it.
        /// </summary>
        public string CollectionType { get; protected set; } = "";

        /// <summary>
        /// Starts true so that the first fetch is made. Each GetNextSet sets it false before
        /// fetching.
        /// </summary>
        public bool HasMoreItems { get; protected set; } = true;

        protected bool m_bDisposed = false;
        /// <summary>
        /// Read from configuration once, when the retriever is constructed.
        /// </summary>
        protected int nBatchSize = ConfigFileReader.BatchSize;
        protected IMAPIExFolder m_oMapiFolder;
    }

    public class UnFiledItemsMessageRetriever : MappedFolderMessageRetriever
    {
        public UnFiledItemsMessageRetriever(IMAPIExFolder oMapiFolder, weldaVo.IWInterfaces.IWFilingFolder oFilingFolder, bool bDeleteAfterFiling)
        {
            m_oMapiFolder = oMapiFolder;
            m_oFilingFolder = oFilingFolder;
            CollectionType = "Unfiled Items";
            m_bDeleteAfterFiling = bDeleteAfterFiling;
        }

        public override seldeRel.IMAPICollection<IMAPIExMessage> GetNextSet(int nMaxItemsToReturn)
        {
            return GetUnfiledItems(m_oMapiFolder, m_oFilingFolder, nMaxItemsToReturn);
        }

        private seldeRel.IMAPICollection<IMAPIExMessage> GetUnfiledItems(IMAPIExFolder oMapiFolder, weldaVo.IWInterfaces.IWFilingFolder oFilingFolder, int nMaxItemsToReturn)
        {
            Log.TraceEnter();
            seldeRel.IMAPICollection<IMAPIExMessage> mapiMessageCollection = null;
            try
            {
                // Cleared first, so any early exit or exception reports no more items.
                HasMoreItems = false;
                // For example, a maximum of 500 with a batch size of 100 requests 100, and a
                // maximum of 20 requests 20.
                int nItemsToRetrieve = (nMaxItemsToReturn < nBatchSize) ? nMaxItemsToReturn : nBatchSize;
                if (oMapiFolder != null && oFilingFolder != null)
                {
                    String sFolderMoniker = GetClassicFolderMoniker(oFilingFolder);
                    // The helper returns an empty string when the database or folder id is
                    // missing. The query is then skipped and the result stays null.
                    if (sFolderMoniker != null && !String.IsNullOrEmpty(sFolderMoniker))
                    {
                        String sFolderPath = oFilingFolder.ToFolderMoniker();
                        if (sFolderPath != null && !String.IsNullOrEmpty(sFolderPath))
                        {
                            // mxCursor is passed by ref, so the cursor the folder sets is kept in
                            // this object for the next call and for Dispose.
                            object oMessageCollection = oMapiFolder.GetUnfiledItems("foobar", sFolderMoniker, sFolderPath, ConfigFileReader.ExcludedMessageClasses, nItemsToRetrieve, ref mxCursor, true, ConfigFileReader.ExcludeEEMessagesFromMappedFolders);

                            // Only an array result is wrapped. Any other result leaves the
                            // collection null and HasMoreItems false.
                            if (oMessageCollection is Array)
                            {
                                mapiMessageCollection = seldeRel.MAPICollection<IMAPIExMessage>.Create(oMessageCollection);
                            }
                            // A full batch means more items may remain. If 100 are requested, 100
                            // returned sets it true and 73 returned sets it false. When the last
                            // items exactly fill a batch, one more call is needed to find the end.
                            this.HasMoreItems = mapiMessageCollection != null && mapiMessageCollection.Count == nItemsToRetrieve;
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                Log.PublishException(ExceptionType.Error, exp, exp.Message);
            }
            Log.TraceExit();
            return mapiMessageCollection;
        }

        static private string GetClassicFolderMoniker(weldaVo.IWInterfaces.IWFilingFolder oFilingFolder)
        {
            if (string.IsNullOrEmpty(oFilingFolder?.Database) || string.IsNullOrEmpty(oFilingFolder?.folder_id))
                return "";

            return WCSCommonUtils.GetClassicFolderMoniker(oFilingFolder.Database, oFilingFolder.folder_id);
        }

        protected override void Dispose(bool bDispose)
        {
            // m_bDisposed guards this, so the cursor is detached at most once, even if Dispose is
            // called again.
            if (!m_bDisposed)
            {
                ((IMAPIExCursor)mxCursor)?.Detach();
            }
            m_bDisposed = true;
            base.Dispose(bDispose);
        }

        private MAPIExCursor mxCursor = null;
        private readonly weldaVo.IWInterfaces.IWFilingFolder m_oFilingFolder = null;
        private readonly bool m_bDeleteAfterFiling;
    }

    public class RetryFilingItemsRetriever : MappedFolderMessageRetriever
    {
        public RetryFilingItemsRetriever(IMAPIExFolder oMapiFolder)
        {
            m_oMapiFolder = oMapiFolder;
            CollectionType = "RetryFiling Items";
        }

        public override seldeRel.IMAPICollection<IMAPIExMessage> GetNextSet(int nMaxItemsToReturn)
        {
            return GetRetryFilingItems(m_oMapiFolder, nMaxItemsToReturn);
        }

        private seldeRel.IMAPICollection<IMAPIExMessage> GetRetryFilingItems(IMAPIExFolder oMapiFolder, int nMaxItemsToReturn)
        {
            seldeRel.IMAPICollection<IMAPIExMessage> mapiMessageCollection = null;
            try
            {
                HasMoreItems = false;
                int nItemsToRetrieve = (nMaxItemsToReturn < nBatchSize) ? nMaxItemsToReturn : nBatchSize;
                if (oMapiFolder != null)
                {
                    // Only this call's argument comes from here. There is no filing folder or
                    // cursor, so each call asks the folder again.
                    object oMessageCollection = oMapiFolder.SafeGetItemsForRetryFiling(nItemsToRetrieve);
                    if (oMessageCollection != null)
                    {
                        // Unlike the unfiled path, any non-null result is wrapped, without
                        // checking that it is an array.
                        mapiMessageCollection = seldeRel.MAPICollection<IMAPIExMessage>.Create(oMessageCollection);
                        this.HasMoreItems = mapiMessageCollection != null && mapiMessageCollection.Count == nItemsToRetrieve;
                    }
                }
            }
            catch (Exception exp)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, exp, exp.Message);
            }
            return mapiMessageCollection;
        }
    }
}
