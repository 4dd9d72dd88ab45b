using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>A document class and the fields it requires.</summary>
    public class WDocumentClass : IWDocumentClass
    {
        public string Description { get; set; }
        public string Id { get; set; }
        public WSProfileAttributeID[] RequiredFields { get; set; }
        public bool RequiredSubClass { get; set; }
    }
}
