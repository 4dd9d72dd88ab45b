using System.Collections;

namespace iManEMMCommonObjects
{
    /// <summary>
    /// The tracker context a filing location carries: where a tracker task is made for the
    /// e-mails filed there.
    /// </summary>
    public interface ITrackerContext
    {
        ITrackerContext Clone();

        Hashtable ToHashTable();

        bool IsValid();
    }
}
