/*
 * Keeps, per store entry ID, the users recorded in associated messages of class
 * IPM.Note.imSharedMailboxUsersInfo in a store's default folder, where each message's
 * FilingLocations holds a comma-separated list. UpdateSharedMailboxUsersLists reads them through
 * GetUserLists into the in-memory map, lowercased and deduplicated. UpdateUserLists appends one
 * user to the stored message, creating the message if absent, and returns the resulting list
 * without changing the map.
 */
using System;
using System.Collections.Generic;
using weldaVo.Utilities;
using Interop.MIVONOR;

namespace iwWCS
{
    public class SharedMailboxUsersList : ISharedMailboxUsersList
    {
        /// <summary>
        /// Keyed by store EntryId; each value holds lowercased users with blanks and duplicates
        /// removed. The 5 is only an initial capacity.
        /// </summary>
        Dictionary<string, List<string>> m_mapUsersList = new Dictionary<string, List<string>>(5);

        public SharedMailboxUsersList()
        {
        }

        public static ISharedMailboxUsersList GetInstance()
        {
            return new SharedMailboxUsersList();
        }

        public Dictionary<string, List<string>> GetSharedMailboxUsersLists()
        {
            // Returns the dictionary itself, so callers holding it see later updates.
            return m_mapUsersList;
        }

        public void UpdateSharedMailboxUsersLists(IMAPIExStore oStore)
        {
            Log.TraceEnter();
            try
            {
                if (oStore == null)
                {
                    return;
                }

                List<string> users = new List<string>();
                string[] allUsers = GetUserLists(oStore);
                if (allUsers != null && allUsers.Length > 0)
                {
                    foreach (string user in allUsers)
                    {
                        // Example: " " is skipped, while "Bob" and "bob" both collapse to a single
                        // "bob".
                        if (!string.IsNullOrWhiteSpace(user))
                            if (!users.Contains(user.ToLower()))
                            {
                                users.Add(user.ToLower());
                            }
                    }
                }

                // Replaces the store's entry on every call; when no users are found it becomes an
                // empty list rather than being removed. If an exception is thrown first, the
                // previous entry stays.
                m_mapUsersList[oStore.EntryId] = users;
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.Error, ex, ex.Message);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Joins the FilingLocations of every matching associated message, then splits on commas;
        /// for example, "a,b" then "c" gives a, b, c. A comma is added before each later message
        /// even when its value is blank, so empty entries can appear, and the caller filters them
        /// out. Returns null for a null store, no messages, all-blank values or a caught exception.
        /// </summary>
        protected string[] GetUserLists(IMAPIExStore oStore)
        {
            string[] allUsers = null;

            string messageClass = "IPM.Note.imSharedMailboxUsersInfo";
            try
            {
                if (oStore == null)
                {
                    return allUsers;
                }
                string storeEntryId = oStore.EntryId;
                string filingLocations = string.Empty;

                IMAPIExFolder rootFolder = oStore.SafeGetDefaultFolderFromStore();
                object result = rootFolder?.GetAllAssociatedMessages(messageClass);
                Array result_array = result as Array;
                if (result != null)
                {
                    for (int i = 0; i < result_array.Length; i++)
                    {
                        MAPIExMessage message = result_array.GetValue(i) as MAPIExMessage;
                        if (message != null)
                        {
                            if (!string.IsNullOrWhiteSpace(filingLocations.ToString()))
                                filingLocations += ",";
                            if (!string.IsNullOrWhiteSpace(message.FilingLocations))
                                filingLocations += message.FilingLocations;
                        }
                    }

                    if (!string.IsNullOrWhiteSpace(filingLocations))
                    {
                        allUsers = filingLocations.Split(',');
                    }
                }

                if (rootFolder != null)
                    rootFolder.SafeDetach();
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.Error, ex, ex.Message);
            }

            return allUsers;
        }

        /// <summary>
        /// Appends sUser to the single associated message when it is not already listed, saves the
        /// change and returns the stored list split on commas. If the user is already present, the
        /// existing list is returned unchanged. It returns null for a null store, an empty user or
        /// a caught exception.
        /// </summary>
        public string[] UpdateUserLists(IMAPIExStore oStore, string sUser)
        {
            string[] allUsers = null;

            string messageClass = "IPM.Note.imSharedMailboxUsersInfo";
            try
            {
                if (oStore == null || string.IsNullOrEmpty(sUser))
                {
                    return allUsers;
                }
                string storeEntryId = oStore.EntryId;
                string filingLocations = string.Empty;

                IMAPIExFolder rootFolder = oStore.SafeGetDefaultFolderFromStore();
                MAPIExMessage associatedMessage = rootFolder?.FindAssociatedMessage(messageClass, false);

                if (associatedMessage != null)
                {
                    filingLocations = associatedMessage.FilingLocations;
                    // This is a case-sensitive test against each comma-separated stored entry.
                    if (Array.IndexOf(filingLocations.Split(','), sUser) < 0)
                    {
                        // A stored value of length 0 or 1 is replaced rather than appended to:
                        // "a,b" with "c" becomes "a,b,c", but "" becomes "c".
                        if (filingLocations.Length > 1)
                        {
                            associatedMessage.FilingLocations = filingLocations + "," + sUser;
                        }
                        else
                        {
                            associatedMessage.FilingLocations = sUser;
                        }
                        associatedMessage.SaveChanges();

                        // Re-reads the saved property; if it comes back empty, the locally built
                        // string is used instead.
                        string sUpdatedFilingLocations = associatedMessage.FilingLocations;
                        if (string.IsNullOrEmpty(sUpdatedFilingLocations))
                        {
                            filingLocations = filingLocations + "," + sUser;
                        }
                        else
                        {
                            filingLocations = sUpdatedFilingLocations;
                        }
                    }
                }
                else if (rootFolder != null)
                {

                    // With no message yet, one is created holding this user as its only entry.
                    associatedMessage = rootFolder.CreateAssociatedMessage(messageClass);
                    if (associatedMessage != null)
                    {
                        associatedMessage.Subject = "Shared Mailbox Users List";
                        associatedMessage.FilingLocations = sUser;
                        associatedMessage.SaveChanges();

                        filingLocations = associatedMessage.FilingLocations;
                        if (string.IsNullOrEmpty(filingLocations))
                        {
                            filingLocations = sUser;
                        }
                    }

                    rootFolder.SafeDetach();
                }

                if (!string.IsNullOrWhiteSpace(filingLocations))
                {
                    allUsers = filingLocations.Split(',');
                }

            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.Error, ex, ex.Message);
            }
            return allUsers;
        }
    }
}
