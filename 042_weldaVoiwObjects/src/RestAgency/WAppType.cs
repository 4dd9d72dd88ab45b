using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>A file type (application alias) of a library.</summary>
    public class WAppType : IWAppType
    {
        public string ID { get; set; }
        public string Description { get; set; }
    }
}
