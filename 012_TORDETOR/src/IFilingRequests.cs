using System.Collections;
using System.Collections.Generic;
using weldaVo.IWInterfaces;

namespace TORDETOR
{
    /// <summary>
    /// The filing queue's requests: add one with its e-mails, locations and profile, look them
    /// up, update their status and remove them.
    /// </summary>
    public interface IFilingRequests
    {
        int Add(Hashtable htInputParams, Hashtable[] htEMails, IWEnumerableProfile profile);

        bool Delete(List<int> listRequestIds);

        int DeleteOldFilingRequests(int nNoOfDaysBeforeDelete);

        int GetLastRequestID();

        int GetRequestID(string sEmailEntryID, string sFolderID);

        int UpdateFilingStatuses(Hashtable htParams);

        IWEnumerableProfile GetProfileForRequest(int nRequestId);
    }
}
