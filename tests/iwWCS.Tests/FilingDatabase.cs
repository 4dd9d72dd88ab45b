using System;
using dalveMex;

namespace iwWCS.Tests
{
    /// <summary>
    /// The filing wrapper's database, one per process: in the mail client's add-in the suggestion
    /// database, in the filing service the WCS database. Here the service's, except while a test
    /// plays the add-in.
    /// </summary>
    internal sealed class FilingDatabase : iwovEFSWrapper
    {
        /// <summary>Runs work with the suggestion database as the wrapper's, as in the add-in's process.</summary>
        public static void AsAddin(Action<iwovEFSWrapper> work)
        {
            TORDETOR.Database service = Database;
            Database = TORDETOR.DatabaseFactory.GetSuggestionDatabase();
            try
            {
                work(new FilingDatabase());
            }
            finally
            {
                Database = service;
            }
        }

        /// <summary>The service opens its database afresh at its next run, as it does at start.</summary>
        public static void Reopen()
        {
            Database = null;
        }
    }
}
