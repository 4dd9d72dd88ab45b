/*
 * Plain data object whose fields start as the current time, empty strings, enabled, and wstype
 * "custom1".
 */
using System;

namespace iwPortable
{
    public class iwPortableClient
    {
        public DateTime activity_date = DateTime.Now;
        public string description = string.Empty;
        public bool enabled = true;
        public string id = string.Empty;
        public string wstype = "custom1";
    }
}
