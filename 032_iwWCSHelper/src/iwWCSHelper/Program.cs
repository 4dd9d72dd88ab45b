/*
 * Runs a single-instance cleanup that deletes up to 100 search folders under the mail store root
 * whose decoded names start with known prefixes. It tries the Outlook object model first and the
 * MAPI library second. The MAPI helper supplies the root entry ID and the Outlook helper
 * enumerates and filters its children. A failure on one folder is logged without stopping the
 * others, and a registry flag is set only when no folders match.
 */
using Microsoft.Office.Interop.Outlook;
using System;
using System.Linq;
using weldaVo.Utilities;
using iwWCSHelper.Properties;



namespace iwWCSHelper
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            // Log startup arguments
            Log.Info("iwWCSHelper started with arguments: " + String.Join(" ", args));

            // Check if another instance is already running
            bool isNewInstance;

            // The Local\ prefix scopes the mutex to the current session, so a copy running in
            // another session does not block this one.
            var applicationName = "Local\\{973E43FD-CD56-4516-B104-B928833B5452}";

            // The true argument requests initial ownership; isNewInstance is false when the named
            // mutex already existed.
            using (var mutex = new System.Threading.Mutex(true, applicationName, out isNewInstance))
            {
                if (!isNewInstance)
                {
                    Log.Info("Another instance is already running. Exiting.");
                    return;
                }

                Log.Info("No other instance running. Proceeding with execution.");

                try
                {
                    CleanupSearchFolders();
                }
                catch (System.Exception ex)
                {
                    Log.PublishException(ExceptionType.Unknown, ex, ex.Message);
                }
            }
        }

        private static void CleanupSearchFolders()
        {
            MapiHelper mapiHelper = new MapiHelper();
            OutlookHelper outlookHelper = new OutlookHelper();
            var rootEntryID = mapiHelper.getRootFolderEntryID();
            // With a cap of 100, folders past the first 100 matches are left untouched in this
            // run.
            var badfolders = outlookHelper.GetBadSearchFolders(rootEntryID, 100);

            if (badfolders.Count == 0)
            {
                Log.Info("No bad search folders found");
                // The flag is written only on a run that finds nothing, so a run that deleted
                // folders leaves it unset.
                StoreCompletedStatus();
                return;
            }
            var count = 0;
            foreach (MAPIFolder folder in badfolders)
            {
                try
                {
                    var correctedname = outlookHelper.GetCorrectFolderName(folder.Name);
                    Log.Info("Removing name: " + folder.Name + " - decoded name: " + correctedname + " with id: " + folder.EntryID);
                    // First try to remove it using OUtlook object model 
                    var retVal = outlookHelper.DeleteFolder(folder);
                    if (retVal)
                    {
                        count++;
                        continue;
                    }

                    // Outlook failed to remove the folder, now try with mapi library.
                    if (mapiHelper.DeleteFolder(folder))
                    {
                        count++;
                    }
                }
                catch (System.Exception ex)
                {
                    // Exceptions from reading Name or EntryID land here, and the loop moves on to
                    // the next folder.
                    Log.PublishException(ExceptionType.Unknown, ex, "CleanupSearchFolders");
                }

            }
            Log.Info(string.Format("Successfully removed {0} folders", count));
        }

        private static void StoreCompletedStatus()
        {
            String keyname = @"SOFTWARE\weldaVo\Work\10.0\WCS\Config";
            String keyvalue = "SearchFolderCleanupCompleted";
            RegistryHandler.SetDWORDValue(keyname, keyvalue, 1);
        }
    }
}
