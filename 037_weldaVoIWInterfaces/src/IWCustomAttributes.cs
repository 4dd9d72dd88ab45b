namespace weldaVo.IWInterfaces
{
    /// <summary>Values of a custom attribute lookup table.</summary>
    public interface IWCustomAttributes
    {
    }
}
