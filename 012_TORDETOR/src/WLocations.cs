/*
 * Records filed locations and answers filing suggestions from them. Add updates or inserts a
 * location, then links its conversation and actors to it. GetFilingSuggestions tries three lookups
 * in turn. The delete methods clear locations by moniker or remove all history tables.
 */
using weldaVo.IWInterfaces;
using System.Collections;

namespace TORDETOR
{
    public static class WLocations
    {
        public static string Add(IConnection connection, Hashtable htInputParams)
        {
            string retStr = string.Empty;
            if (connection != null)
            {
                var inputParams = new InputParserLocations(htInputParams);

                // When the location already exists, UpdateIfExists returns its SID through retStr;
                // only otherwise is a new row inserted.
                if (!Table.Locations.UpdateIfExists(connection, inputParams, out retStr))
                {
                    retStr = Table.Locations.InsertRow(connection, inputParams);
                }

                // The conversation and actor links are written both for an update and for an
                // insert, always against the SID in retStr.
                var sConversationSID = Table.Conversations.GetOrInsert(connection, inputParams.ConversationThread, inputParams.Subject);
                var listActorSID = Table.Actors.InsertMultiple(connection, inputParams.GetActors());
                Table.ConversationLocations.InsertRow(connection, sConversationSID, retStr);
                Table.ActorsLocations.InsertMultiple(connection, listActorSID, retStr);
            }
            return retStr;
        }

        public static Hashtable[] GetFilingSuggestions(IConnection connection, Hashtable htInputParams)
        {
            Hashtable[] hashTables = null;
            if (htInputParams != null)
            {
                var suggestions = new InputParserSuggestions(htInputParams);

                hashTables = Table.Locations.SelectByLuggageTag(connection, suggestions);
                // The next lookup runs only when the previous one returned an empty array. A null
                // result ends the chain and becomes an empty array.
                if (hashTables != null && hashTables.Length == 0)
                {
                    hashTables = Table.Locations.SelectByConversationThread(connection, suggestions);
                    if (hashTables != null && hashTables.Length == 0)
                    {
                        hashTables = Table.Locations.SelectByActors(connection, suggestions);
                    }
                }
            }
            return hashTables ?? new Hashtable[] { }; //return an empty array (documented)
        }

        public static int Delete(IConnection connection, string sFolderMoniker)
        {
            var totalAffected = -1;
            if (connection != null && !string.IsNullOrEmpty(sFolderMoniker))
            {
                totalAffected = Table.Locations.Delete(connection, sFolderMoniker);
                // Orphaned conversations are cleaned up only when some location was deleted, and
                // their count is added; -1 means invalid input.
                if (totalAffected > 0)
                {
                    totalAffected += Table.Conversations.DeleteOrphans(connection);
                }

            }
            return totalAffected;
        }

        public static int DeleteAllHistory(IConnection connection)
        {
            int nAffected = 0;
            if (connection != null)
            {
                // The result counts tables that had rows removed, from 0 to 5, not rows. Link
                // tables are cleared before the tables they reference.
                nAffected += (Table.ConversationLocations.DeleteAll(connection) > 0) ? 1 : 0;
                nAffected += (Table.Conversations.DeleteAll(connection) > 0) ? 1 : 0;
                nAffected += (Table.ActorsLocations.DeleteAll(connection) > 0) ? 1 : 0;
                nAffected += (Table.Actors.DeleteAll(connection) > 0) ? 1 : 0;
                nAffected += (Table.Locations.DeleteAll(connection) > 0) ? 1 : 0;
            }
            return nAffected;
        }
    }
}
