using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Office.Interop.Outlook;
using weldaVo.Utilities;
using System.Diagnostics;

namespace iwWCSHelper
{
    /// <summary>
    /// Finds and deletes search folders through the Outlook object model, matched by name prefix.
    /// </summary>
    class OutlookHelper
    {
        private Application outlookApp;
        private NameSpace outlookNamespace;
        /// <summary>
        /// Prefixes are compared case-insensitively against the decoded name, not the raw folder
        /// name.
        /// </summary>
        private List<String> validSearchFolders = new List<string>() { "imWCSInboxFiler", "WCSE_SFMailboxSync", "iManQueuedSearchFolder", "imWCSRetryFiler" };

        public OutlookHelper()
        {
            outlookApp = new Application();                                                                                   // create a new outlook instance
            outlookNamespace = outlookApp.GetNamespace("MAPI");  //Returns a NameSpace object of the specified type. Takes a namespace as an argument
        }

        /// <summary>
        /// Returns at most folderCountToRetrieve matches; only matches count toward the limit, so
        /// skipped folders do not use it up.
        /// </summary>
        internal List<MAPIFolder> GetBadSearchFolders(string rootEntryid, int folderCountToRetrieve)
        {
            var retVal = new List<MAPIFolder>();
            MAPIFolder rootOfSearchFolder = outlookNamespace.GetFolderFromID(rootEntryid);

            int counter = 0;

            foreach (MAPIFolder eachSrhFolder in rootOfSearchFolder.Folders)    // Iterates through all Search folder.
            {
                // Entries that are not Folder objects are skipped and never logged.
                if (eachSrhFolder is Folder)    // search folder is of type folder. Check if that is the case.
                {
                    // Check if the folder is spawned by weldaVo

                    var correctedname = GetCorrectFolderName(eachSrhFolder.Name);
                    if (isNamefromWeldavo(correctedname))
                    {
                        counter++;
                        retVal.Add(eachSrhFolder);
                    }
                    else
                    {
                        Log.Debug("Skipping folder name: " + eachSrhFolder.Name + " - decoded name: " + correctedname + " with id: " + eachSrhFolder.EntryID);
                    }
                    // With a limit of zero or less, the first Folder checked ends the loop,
                    // whether or not it matched.
                    if (counter >= folderCountToRetrieve)
                    {
                        break;
                    }
                }
            }
            return retVal;
        }

        // This function takes in the outlook internal folder name and decodes it into regular text. 
        public string GetCorrectFolderName(string name)
        {
            // Each input char becomes two output chars, low byte first, so the result is twice as
            // long; "AB" becomes "A\0B\0".
            StringBuilder retVal = new StringBuilder();

            for (int i = 0; i < name.Length; i++)
            {
                var character = name[i];
                // folders are stored as Unicode (each char is 2 bytes)
                byte lowOrder = (byte)(character & 0xFF);
                // The high byte is kept even when zero, so plain text gains a null char after
                // every letter.
                byte highOrder = (byte)((character >> 8) & 0xFF);
                retVal.Append((char)lowOrder);
                retVal.Append((char)highOrder);
            }

            return retVal.ToString();
        }

        private bool isNamefromWeldavo(string correctedname)
        {
            bool retVal = false;

            foreach (var item in validSearchFolders)
            {
                // A prefix match is enough, so names with extra text after a listed prefix also
                // count.
                if (correctedname.StartsWith(item, StringComparison.OrdinalIgnoreCase))
                {
                    retVal = true;
                    break;
                }
            }

            return retVal;

        }

        internal bool DeleteFolder(MAPIFolder folder)
        {
            var retVal = false;
            try
            {
                folder.Delete();
                retVal = true;
            }
            catch (System.Exception ex)
            {
                Log.Error("Outlook failed to delete folder: " + folder.Name + " - Id: " + folder.EntryID + " - Error: " + ex.Message);
            }
            return retVal;
        }
    }
}
