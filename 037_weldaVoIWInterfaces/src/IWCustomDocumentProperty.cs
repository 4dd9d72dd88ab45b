namespace weldaVo.IWInterfaces
{
    /// <summary>A custom document property that holds a profile attribute.</summary>
    public interface IWCustomDocumentProperty
    {
        WSProfileAttributeID AttributeID { get; }
        string PropertyName { get; }
        string PropertyValue { get; }
    }
}
