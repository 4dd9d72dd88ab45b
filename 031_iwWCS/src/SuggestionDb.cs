/*
 * Gives static read-only access to a suggestion database, initializing it on first use and
 * querying through its agent when that agent is a WQueryAgent.
 */
using System;
using TORDETOR;
using iManEMMCommonObjects;

namespace iwWCS
{
    public static class SuggestionDb
    {
        static SuggestionDatabase suggestionDB = DatabaseFactory.GetSuggestionDatabaseReadOnly();
        static String sDatabaseGUID = null;
        public static String DatabaseGUID
        {
            get
            {
                // Cached once it is non-empty; while the lookup yields null or empty, it is
                // retried on every read.
                if (string.IsNullOrEmpty(sDatabaseGUID))
                    sDatabaseGUID = (GetReadOnlyInstance().Agent as WQueryAgent)?.DatabaseInfo?.GUID;
                return sDatabaseGUID;
            }
        }

        static SuggestionDatabase GetReadOnlyInstance()
        {
            if (suggestionDB.Initialized == false)
            {
                suggestionDB.Initialize();
            }
            return suggestionDB;
        }

        public static IFilingTasks SelectTasksByEntryIdOrSearchKey(string sEntryId, string sSearchKey, int nMaxRows)
        {
            // Returns null when the agent is not a WQueryAgent; GetFolderPath behaves the same
            // way.
            return (GetReadOnlyInstance().Agent as WQueryAgent)?.FilingTasks.SelectByEntryIdOrSearchKey(sEntryId, sSearchKey, nMaxRows);
        }

        public static String GetFolderPath(String sMoniker)
        {
            return (GetReadOnlyInstance().Agent as WQueryAgent)?.Locations.GetFolderPath(sMoniker);
        }

    }
}
