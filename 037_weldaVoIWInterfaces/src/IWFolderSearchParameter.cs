namespace weldaVo.IWInterfaces
{
    /// <summary>One attribute and value of a folder search.</summary>
    public interface IWFolderSearchParameter
    {
        WFolderSearchAttributeID Attribute { get; }
        string Value { get; }
    }
}
