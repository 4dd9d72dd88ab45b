namespace weldaVo.IWInterfaces
{
    /// <summary>The file types known to the server.</summary>
    public interface IWAppTypes
    {
    }
}
