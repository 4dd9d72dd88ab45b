namespace iManEMMCommonObjects
{
    /// <summary>
    /// A tracker task to create for a filed e-mail: the stored tracker context of the filing
    /// location, with the document the e-mail became.
    /// </summary>
    public interface ITrackerJob
    {
        int JobId { get; }
        int RequestId { get; }
        int FilingTaskId { get; }
        string DocumentId { get; }
        string Umid { get; }
        string CustomerId { get; }
        string LibraryId { get; }
        string MatterWorkId { get; }
        string TrackerId { get; }
        int ContextType { get; }
        int ParentType { get; }
        string PreviousTaskId { get; }
        string NextTaskId { get; }
        string ParentTaskId { get; }
        string CreateAt { get; }
        int Level { get; }
        int Options { get; }
    }
}
