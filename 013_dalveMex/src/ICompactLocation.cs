/*
 * Contract for a location with an id, tracker context, validity check and Hashtable form.
 */
using iManEMMCommonObjects;

namespace dalveMex
{
    public interface ICompactLocation
    {
        string LocationId { get; set; }

        ITrackerContext TrackerContext { get; set; }

        bool IsValid();
        System.Collections.Hashtable ToHashTable();
    }
}
