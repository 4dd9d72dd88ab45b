using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>The client (custom1) and matter (custom2) values the workspaces use, most used first.</summary>
    public class WWorkspaceFacets : IWWorkspaceFacets
    {
        public WorkSpaceFacets[] Clients { get; set; }
        public WorkSpaceFacets[] Matters { get; set; }
    }
}
