/*
 * Carries one tracker job's fields as settable properties so that a reader of the filing queue can
 * fill it, while callers see it through the read-only ITrackerJob interface.
 */
namespace iManEMMCommonObjects
{
    /// <summary>
    /// A tracker job as read from the local filing queue.
    /// </summary>
    public class TrackerJob : ITrackerJob
    {
        public int JobId { get; set; }
        public int RequestId { get; set; }
        public int FilingTaskId { get; set; }
        public string DocumentId { get; set; }
        public string Umid { get; set; }
        public string CustomerId { get; set; }
        public string LibraryId { get; set; }
        public string MatterWorkId { get; set; }
        public string TrackerId { get; set; }
        public int ContextType { get; set; }
        public int ParentType { get; set; }
        public string PreviousTaskId { get; set; }
        public string NextTaskId { get; set; }
        public string ParentTaskId { get; set; }
        /// <summary>
        /// CreateAt is a string, unlike a filing task's RequestTime, and nothing here parses or
        /// checks it as a date.
        /// </summary>
        public string CreateAt { get; set; }
        public int Level { get; set; }
        public int Options { get; set; }
    }
}
