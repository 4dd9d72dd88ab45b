using System;
using System.Globalization;

namespace weldaVo.iwObjects
{
    /// <summary>One update channel and its products.</summary>
    public class WIPCUpdateChannel
    {
        public string ID { get; set; }

        public string Description { get; set; }

        public WIPCUpdatedProductDetail[] Products { get; set; }

        /// <summary>When the update must be installed, UTC as "MM/dd/yyyy HH:mm:ss.fff"; none when empty.</summary>
        public string UtcUpdateDueDate { get; set; }

        /// <summary>The due date read from <see cref="UtcUpdateDueDate"/>; null when none or unreadable.</summary>
        public DateTime? UtcUpdateDueDateObject =>
            DateTime.TryParseExact(UtcUpdateDueDate, "MM/dd/yyyy HH:mm:ss.fff", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out DateTime due)
                ? due
                : (DateTime?)null;
    }
}
