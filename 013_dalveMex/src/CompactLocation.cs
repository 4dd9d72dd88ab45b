/*
 * Pairs a location ID with an optional tracker context, exports both as a hashtable and checks
 * whether they are valid.
 */
using System.Collections;
using iManEMMCommonObjects;

namespace dalveMex
{
	public class CompactLocation : ICompactLocation
	{
		public CompactLocation(string locationId, ITrackerContext trackerContext)
		{
			LocationId = locationId ?? string.Empty;
			// Keeps the result of Clone rather than the caller's instance; a null context stays
			// null.
			TrackerContext = trackerContext?.Clone();
		}

		public Hashtable ToHashTable()
		{
			return new Hashtable
			{
				{ "LocationId", LocationId },
				{ "TrackerContext", TrackerContext?.ToHashTable()}
			};
		}

		public bool IsValid()
		{
			// Valid when the ID is not empty and the context is either absent or valid itself.
			return !string.IsNullOrEmpty(LocationId) && ((TrackerContext == null) || TrackerContext.IsValid());
		}

		public string LocationId { get; set; }
		public ITrackerContext TrackerContext { get; set; }		
	}
}
