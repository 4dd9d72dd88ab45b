/*
 * Hands out a new database object on each call: a SuggestionDatabase built with no argument, or
 * with true as the read-only variant passes, or a WCSDatabase.
 */
using TORVARO.Common;

namespace TORDETOR
{
    public static class DatabaseFactory
    {
        public static SuggestionDatabase GetSuggestionDatabase()
        {
            return new SuggestionDatabase();
        }

        public static SuggestionDatabase GetSuggestionDatabaseReadOnly()
        {
            return new SuggestionDatabase(true);
        }

        public static WCSDatabase GetWCSDatabase()
        {
            return new WCSDatabase();
        }
    }
}
