using System.Collections.Generic;

namespace iManEMMCommonObjects
{
    /// <summary>
    /// A set of filing tasks.
    /// </summary>
    public interface IFilingTasks
    {
        int Count { get; }

        List<IFilingTask> GetTasks();
    }
}
