namespace weldaVo.IWInterfaces
{
    /// <summary>A document class and the fields it requires.</summary>
    public interface IWDocumentClass
    {
        string Description { get; set; }
        string Id { get; }
        WSProfileAttributeID[] RequiredFields { get; }
        bool RequiredSubClass { get; }
    }
}
