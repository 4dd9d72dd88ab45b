namespace weldaVo.IWInterfaces
{
    /// <summary>Facet values of workspace searches.</summary>
    public interface IWWorkspaceFacets
    {
        WorkSpaceFacets[] Clients { get; }
        WorkSpaceFacets[] Matters { get; }
    }
}
