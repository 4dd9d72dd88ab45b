namespace weldaVo.IWInterfaces
{
    /// <summary>A document sub-class and the fields it requires.</summary>
    public interface IWDocumentSubClass
    {
        string Description { get; set; }
        string Id { get; }
        string ParentId { get; }
        WSProfileAttributeID[] RequiredFields { get; }
    }
}
