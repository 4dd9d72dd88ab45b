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

        /// <summary>
        /// A copy of the list, so callers may change it freely.
        /// </summary>
        public List<IFilingTask> GetTasks()
        {
            return new List<IFilingTask>(m_listTasks);
        }
    }
}
