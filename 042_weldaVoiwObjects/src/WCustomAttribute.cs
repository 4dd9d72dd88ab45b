using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>An entry of a custom lookup table (custom1 … custom30): its alias and description.</summary>
    public class WCustomAttribute : IWCustomAttribute
    {
        public string Description { get; set; }
        public bool Enabled { get; set; }
        public string Name { get; set; }
        public IWCustomAttribute Parent { get; set; }
        public WCustomAttributType WSType { get; set; }
    }
}
