/*
 * Contract for storing marking requests and looking up filing locations. Requests go in as
 * Hashtables, one at a time or as a list. They are read back by search parameters and later
 * deleted, retried or marked for deletion by their long ids. Folder data is looked up by moniker.
 */
using System.Collections.Generic;
using Interop.MIVONOR;

namespace dalveMex
{
    public interface IEFSWrapper
    {
        bool Initialize();
        bool AddMarkingRequests(List<System.Collections.Hashtable> markingRequests);
        int AddMarkingRequest(System.Collections.Hashtable markingRequest);

        void GetMarkingRequests(System.Collections.Hashtable searchParams,
          out List<System.Collections.Hashtable> markingRequests);

        bool DeleteMarkingRequests(List<long> requestIds);
        bool UpdateRetryCount(List<long> requestIds);
        bool MarkItemsToDelete(List<long> requestIds);
        System.Collections.Hashtable[] GetFolderPathsByMoniker(string[] sMonikers);
        System.Collections.Hashtable GetLocationByMoniker(string sMoniker);
        bool Initialize(string sUser, IMAPIExSession oMXSession);

        /// <summary>
        /// Each suggestion method takes a different key (subject, conversation index or mail item)
        /// and returns results both as an array and through its two ref parameters.
        /// </summary>
        System.Collections.Hashtable[] GetFilingSuggestionUsingSubject(string subject,
          ref System.Collections.Hashtable oSuggestion,
          ref string strFolderPath);

        System.Collections.Hashtable[] GetFilingSuggestionUsingConversation(string strConvIndex,
          ref System.Collections.Hashtable oSuggestion,
          ref string strFolderPath);

        System.Collections.Hashtable[] GetFilingSuggestionUsingActors(object OutlookMailItem,
          ref System.Collections.Hashtable oSuggestion,
          ref string strFolderPath);

        void AddFilingLocation(LocationInfo filingLocation);
    }
}
