using System.Collections;
using System.Collections.Generic;

namespace weldaVo.Work.Tools.WPickerData
{
    /// <summary>
    /// The file types the save picker offers. A caller hands them over as a list of descriptions
    /// (e.g. "Word Document (*.docx)"); each one's index is its position.
    /// </summary>
    public class WSaveTypeFilters : List<WSaveTypeFilter>
    {
        public WSaveTypeFilters()
        {
        }

        public WSaveTypeFilters(ArrayList descriptions)
        {
            foreach (object description in descriptions)
            {
                Add(new WSaveTypeFilter(description?.ToString(), (uint)Count));
            }
        }

        public ArrayList ToArrayList() => new ArrayList(ConvertAll(filter => filter.Description));
    }
}
