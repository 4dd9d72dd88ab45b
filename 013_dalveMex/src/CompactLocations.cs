/*
 * Collects compact locations, skipping invalid ones and IDs already present, and exports them as
 * hashtables in insertion order.
 */
using System.Collections;
using System.Collections.Generic;

namespace dalveMex
{
	public class CompactLocations
	{
		private readonly List<ICompactLocation> _Locations;
		public CompactLocations(int nSize)
		{
			// nSize only sets the initial capacity, so Count still starts at 0.
			_Locations = new List<ICompactLocation>(nSize);
		}

		public int Count => _Locations?.Count ?? 0;

		public void Add(ICompactLocation newLocation)
		{
			// IDs are compared ignoring case, so adding "Loc1" after "LOC1" does nothing; null
			// entries are skipped too.
			if ((newLocation?.IsValid() ?? false )
				&& (!_Locations.Exists(x => string.Compare(x.LocationId, newLocation.LocationId, System.StringComparison.InvariantCultureIgnoreCase) == 0 )))
			{
				_Locations.Add(newLocation);
			}
		}

		public List<Hashtable> ToHashTables()
		{
			var locations = new List<Hashtable>();
			foreach (var loc in _Locations)
			{
				locations.Add(loc.ToHashTable());
			}
			return locations;
		}
	}
}
