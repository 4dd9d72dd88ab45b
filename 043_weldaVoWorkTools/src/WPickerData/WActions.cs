using System.Collections;
using System.Collections.Generic;

namespace weldaVo.Work.Tools.WPickerData
{
    /// <summary>The actions a picker offers, in order; callers hand them over as a list of <see cref="WAction"/>.</summary>
    public class WActions : List<WAction>
    {
        public WActions()
        {
        }

        public WActions(ArrayList actions)
        {
            foreach (WAction action in actions)
            {
                Add(action);
            }
        }

        public ArrayList ToArrayList() => new ArrayList(this);
    }
}
