namespace weldaVo.IWInterfaces
{
    /// <summary>The option groups of a server.</summary>
    public interface IWOptions
    {
        int Count { get; }
        IWOption ItemByName(string name);
    }
}
