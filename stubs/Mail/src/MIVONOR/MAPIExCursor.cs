// Stand-in for the MAPI wrapper library's paging cursor.
using System.Collections.Generic;

namespace Interop.MIVONOR
{
    /// <summary>
    /// The entry IDs a paged read selected at its first call, and how far the reader has come;
    /// later pages continue over the same selection.
    /// </summary>
    public class MAPIExCursor : IMAPIExCursor
    {
        internal MAPIExCursor(List<string> entryIds)
        {
            EntryIds = entryIds;
        }

        internal List<string> EntryIds { get; private set; }

        internal int Position { get; set; }

        public void Detach()
        {
            EntryIds = new List<string>();
            Position = 0;
        }
    }
}
