/*
 * Wraps the distribution lists an address entry belongs to, caching the array from
 * DistListsOfMember and fetching it again once the cached copy is older than the configured number
 * of hours.
 */
using weldaVo.Utilities;
using System.Linq;
using System.Text;

namespace iwWCS
{
    public class DistLists
    {
        private Interop.MIVONOR.MAPIExAddressEntry AddressEntry { get; }
        private object[] Entries { get; set; }
        private System.Diagnostics.Stopwatch StopWatch { get; }

        public DistLists(Interop.MIVONOR.MAPIExAddressEntry addrEntry)
        {
            AddressEntry = addrEntry;

            try
            {
                Entries = (object[])AddressEntry.DistListsOfMember;
            }
            catch
            {
                // Any failure reading the lists on construction leaves an empty array, so Length
                // starts at zero; a failure inside Refresh is not caught.
                Entries = new object[0];
            }

            StopWatch = new System.Diagnostics.Stopwatch();
            StopWatch.Start();
        }

        public Interop.MIVONOR.MAPIExDistListEntry this[int index]
        {
            // The indexer reads the cached array without checking its age, and gives null for an
            // element that is not a MAPIExDistListEntry.
            get { return Entries[index] as Interop.MIVONOR.MAPIExDistListEntry; }
        }

        public int Length
        {
            get
            {
                if (RequireRefresh())
                {
                    Refresh();
                }
                return Entries.Length;
            }
        }

        private bool RequireRefresh()
        {
            // Elapsed.TotalHours counts every hour elapsed, whole days included, so a refresh
            // interval of 24 or more is honoured.
            return (StopWatch.Elapsed.TotalHours >= dalveMex.ConfigFileReader.DistListRefreshInterval);
        }

        private void Refresh()
        {
            Log.TraceEnter();
            Entries = (object[])AddressEntry.DistListsOfMember;            
            StopWatch.Restart();
            Log.TraceExit();
        }

        public override string ToString()
        {
            // Reading Length first may refresh the cache; the addresses are joined with commas, so
            // three lists give "a,b,c" and no lists give an empty string.
            int count = this.Length;
            StringBuilder sb = new StringBuilder();
            for(int i = 0; i < count; i++)
            {
                if(i == count -1) 
                {
                    sb.Append(this[i].SmtpAddress);
                }
                else
                {
                    sb.Append(this[i].SmtpAddress + ",");
                }
            }
            return sb.ToString();
        }
    }
}
