using System.Collections.Generic;

namespace iManEMMCommonObjects
{
    /// <summary>
    /// The filing tasks in the order they were added.
    /// </summary>
    public class FilingTasks : IFilingTasks
    {
        private readonly List<IFilingTask> m_listTasks = new List<IFilingTask>();

        public int Count => m_listTasks.Count;

        public void Add(IFilingTask task)
        {
            m_listTasks.Add(task);
        }

        public void ClearAll()
        {
            m_listTasks.Clear();
        }

        /// <summary>The tasks of one e-mail (by entry ID, compared without case).</summary>
        public FilingTasks FindAll(string sEntryId)
        {
            var found = new FilingTasks();
            m_listTasks.FindAll(t => string.Equals(t.EMailEntryId, sEntryId, System.StringComparison.OrdinalIgnoreCase)).ForEach(found.Add);
            return found;
        }

        /// <summary>The task of one e-mail to one location, or null.</summary>
        public IFilingTask Find(string sEntryId, string sLocationMoniker)
        {
            return m_listTasks.Find(t => string.Equals(t.EMailEntryId, sEntryId, System.StringComparison.OrdinalIgnoreCase)
                && string.Equals(t.LocationMoniker, sLocationMoniker, System.StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// A copy of the list, so callers may change it freely.
        /// </summary>
        public List<IFilingTask> GetTasks()
        {
            return new List<IFilingTask>(m_listTasks);
        }
    }
}
