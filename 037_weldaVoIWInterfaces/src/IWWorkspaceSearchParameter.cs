namespace weldaVo.IWInterfaces
{
    /// <summary>One attribute and value of a workspace search.</summary>
    public interface IWWorkspaceSearchParameter
    {
        WWorkspaceSearchAttributeID Attribute { get; }
        string Value { get; }
    }
}
