/*
 * Contract for building and reading a map from string keys to lists of strings, filled from a
 * store.
 */
using System.Collections.Generic;

namespace iwWCS
{
    public interface ISharedMailboxUsersList
    {
        void UpdateSharedMailboxUsersLists(Interop.MIVONOR.IMAPIExStore oStore);
        Dictionary<string, List<string>> GetSharedMailboxUsersLists();
        string[] UpdateUserLists(Interop.MIVONOR.IMAPIExStore oStore, string sUser);
    }
}
