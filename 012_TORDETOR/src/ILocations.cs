using System.Collections;

namespace TORDETOR
{
    /// <summary>
    /// The locations e-mails were filed to, with the conversations and addresses that lead to
    /// them: the store the filing suggestions come from.
    /// </summary>
    public interface ILocations
    {
        int Add(Hashtable[] arrLocations);

        int Delete(string sMoniker);

        int DeleteAll();

        Hashtable[] GetSuggestions(Hashtable htInputParams);

        Hashtable[] GetRecentLocations(int nMaxLocations);

        void GetClientMatter(string sMoniker, string sFolderPath, ref string sClient, ref string sMatter);

        Hashtable[] GetFolderPathsByMoniker(string[] sMonikers);

        Hashtable GetLocationByMoniker(string sMoniker);

        bool IsLocationExist(string sMoniker);

        string GetFolderPath(string sMoniker);
    }
}
