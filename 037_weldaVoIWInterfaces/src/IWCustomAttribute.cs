namespace weldaVo.IWInterfaces
{
    /// <summary>A value of a custom attribute lookup table (custom1 … custom30).</summary>
    public interface IWCustomAttribute
    {
        string Description { get; set; }
        bool Enabled { set; }
        string Name { get; set; }
        IWCustomAttribute Parent { get; }
        WCustomAttributType WSType { set; }
    }
}
