using System.Collections.Generic;

namespace weldaVo.Work.Tools.WPickerData
{
    /// <summary>The objects a picker hands back to its caller.</summary>
    public class WObjects : List<WObject>
    {
    }
}
