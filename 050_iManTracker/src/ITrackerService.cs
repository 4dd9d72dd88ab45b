using iManEMMCommonObjects;

namespace iManTracker
{
    /// <summary>The tracker service: makes a task for a tracker job of a filed e-mail.</summary>
    public interface ITrackerService
    {
        /// <summary>The token sent with each request.</summary>
        string AuthToken { get; set; }

        /// <summary>Makes the job's task for the user; false when the tracker refused or could not be reached.</summary>
        bool CreateTask(ITrackerJob job, string sUserId);

        /// <summary>The HTTP status of the last request, 0 when none got an answer.</summary>
        int GetLastErrorCode();
    }
}
