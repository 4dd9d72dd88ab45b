namespace weldaVo.IWInterfaces
{
    /// <summary>A named group of options.</summary>
    public interface IWOption
    {
        IWOptionKeys OptionNameValueCollection { get; }
    }
}
