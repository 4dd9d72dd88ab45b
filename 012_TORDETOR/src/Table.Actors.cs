/*
 * Stores the addresses seen on filed messages and links them to locations. Actors.InsertMultiple
 * adds each address and reads back its SID; those SIDs are what ActorsLocations.InsertMultiple
 * takes to link the addresses to one location.
 */
using System.Collections.Generic;

namespace TORDETOR
{
    public static partial class Table
    {
        /// <summary>
        /// ACTORS: the e-mail addresses seen on filed messages, each once (without case).
        /// </summary>
        public static class Actors
        {
            /// <summary>
            /// Adds the addresses not yet known; returns the SIDs of all given addresses.
            /// </summary>
            public static List<string> InsertMultiple(IConnection connection, List<string> listAddresses)
            {
                var listSIDs = new List<string>();
                foreach (string sAddress in listAddresses)
                {
                    // INSERT OR IGNORE skips an address the table's constraints reject, so an
                    // address already known keeps its existing row and SID.
                    connection.ExecuteNonQuery("INSERT OR IGNORE INTO ACTORS(Address) VALUES(@Address)",
                        ParametersBuilder.CreateInstance().Add("Address", sAddress));
                    string sSID = connection.GetValue("SELECT SID FROM ACTORS WHERE Address = @Address",
                        ParametersBuilder.CreateInstance().Add("Address", sAddress), "SID");
                    // GetValue gives an empty string on error, and such addresses are left out, so
                    // the list can be shorter than the input; an address given twice yields its
                    // SID twice.
                    if (!string.IsNullOrEmpty(sSID))
                    {
                        listSIDs.Add(sSID);
                    }
                }
                return listSIDs;
            }

            public static int DeleteAll(IConnection connection)
            {
                return connection.ExecuteNonQuery("DELETE FROM ACTORS");
            }
        }

        /// <summary>
        /// ACTORS_LOCATIONS: which addresses led to which location.
        /// </summary>
        public static class ActorsLocations
        {
            public static void InsertMultiple(IConnection connection, List<string> listActorSIDs, string sLocationSID)
            {
                // An empty location SID links nothing, so no row is written without a location.
                if (!string.IsNullOrEmpty(sLocationSID))
                {
                    foreach (string sActorSID in listActorSIDs)
                    {
                        // A pair the table's constraints reject, such as one already linked, is
                        // skipped instead of raising an error.
                        connection.ExecuteNonQuery("INSERT OR IGNORE INTO ACTORS_LOCATIONS(ActorId, LocationId) VALUES(@ActorId, @LocationId)",
                            ParametersBuilder.CreateInstance().Add("ActorId", sActorSID).Add("LocationId", sLocationSID));
                    }
                }
            }

            public static int DeleteAll(IConnection connection)
            {
                return connection.ExecuteNonQuery("DELETE FROM ACTORS_LOCATIONS");
            }
        }
    }
}
