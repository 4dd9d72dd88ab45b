/*
 * Names the default folder kinds the interop store can return, with 0 for a folder that is none of
 * them; the MAPI helper asks for Inbox and walks up its parents to reach the store roots.
 */
#pragma warning disable CS1591

namespace Interop.MIVONOR
{
    [System.Runtime.InteropServices.TypeIdentifierAttribute("2E003242-DE70-460C-A561-5F298FB07C00", "Interop.MIVONOR.MAPIExDefaultFolders")]
    public enum MAPIExDefaultFolders
    {

        NonDefaultFolder = 0,


        DeletedItems = 1,


        Outbox = 2,


        SentMail = 3,


        Inbox = 4,


        Calendar = 5,


        Contacts = 6,


        Journal = 7,


        Notes = 8,


        Tasks = 9,


        Drafts = 10,
    }
}
#pragma warning restore CS1591
