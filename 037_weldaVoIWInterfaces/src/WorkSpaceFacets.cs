namespace weldaVo.IWInterfaces
{
    /// <summary>One facet value of a workspace search: an id and its description.</summary>
    public class WorkSpaceFacets
    {
        public string Id { get; set; }
        public string Description { get; set; }
    }
}
