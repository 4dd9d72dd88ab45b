using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>A document sub-class of a class and the fields it requires.</summary>
    public class WDocumentSubClass : IWDocumentSubClass
    {
        public string Description { get; set; }
        public string Id { get; set; }
        public string ParentId { get; set; }
        public WSProfileAttributeID[] RequiredFields { get; set; }
    }
}
