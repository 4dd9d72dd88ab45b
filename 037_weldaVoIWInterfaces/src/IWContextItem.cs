namespace weldaVo.IWInterfaces
{
    /// <summary>A named value handed to a command.</summary>
    public interface IWContextItem
    {
        object Object { get; }
    }
}
