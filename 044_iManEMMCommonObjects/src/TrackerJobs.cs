using System.Collections.Generic;

namespace iManEMMCommonObjects
{
    /// <summary>
    /// The tracker jobs in the order they were added.
    /// </summary>
    public class TrackerJobs
    {
        private readonly List<ITrackerJob> m_listJobs = new List<ITrackerJob>();

        public int Count => m_listJobs.Count;

        public void Add(ITrackerJob job)
        {
            m_listJobs.Add(job);
        }

        public void AddRange(TrackerJobs jobs)
        {
            m_listJobs.AddRange(jobs.m_listJobs);
        }

        /// <summary>
        /// A copy of the list, so callers may change it freely.
        /// </summary>
        public List<ITrackerJob> GetJobs()
        {
            return new List<ITrackerJob>(m_listJobs);
        }
    }
}
