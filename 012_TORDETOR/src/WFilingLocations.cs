/*
 * Turns destination hashtables into filing-location rows. A destination is kept only if its
 * LocationId moniker contains a database name before the first '!' and a location SID comes back
 * from get-or-insert. Each kept destination is returned paired with its original hashtable.
 */
using TORVARO.Common;
using System.Collections;
using System.Collections.Generic;

namespace TORDETOR
{

    public class FilingLocation
    {
        public string SID { get; set; }

        public Hashtable DestinationInfo { get; set; }
    }

    public static class WFilingLocations
    {
        public static List<FilingLocation> InsertMultiple(IConnection connection, List<Hashtable> inputDestinations)
        {
            List<FilingLocation> listLocations = new List<FilingLocation>();

            foreach (Hashtable htDestination in inputDestinations)
            {
                // Null entries are skipped without being counted.
                if (htDestination != null)
                {
                    var sMoniker = InputParser.GetValueByName(htDestination, "LocationId");

                    string sDBName = GetDBNameFromMoniker(sMoniker);
                    if (!string.IsNullOrEmpty(sMoniker) && !string.IsNullOrEmpty(sDBName))
                    {
                        // Get-or-insert reuses an existing row, so the same moniker in two
                        // destinations yields the same SID twice.
                        var sLocationId = Table.FilingLocations.GetOrInsertRow(connection, sDBName, sMoniker);
                        if (!string.IsNullOrEmpty(sLocationId))
                        {
                            listLocations.Add(new FilingLocation
                            {
                                SID = sLocationId,
                                DestinationInfo = htDestination
                            });
                        }
                    }
                }
            }

            return listLocations;
        }

        private static string GetDBNameFromMoniker(string sMoniker)
        {
            var exclamationIndex = sMoniker?.IndexOf('!') ?? -1;
            // The result is null when there is no '!' or when '!' comes first: "abc!def" gives
            // "abc", while "!def" and "abcdef" give null.
            if (exclamationIndex <= 0)
            {
                return null;
            }
            return sMoniker?.Substring(0, exclamationIndex);
        }
    }
}
