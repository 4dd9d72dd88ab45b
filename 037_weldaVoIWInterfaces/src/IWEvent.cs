namespace weldaVo.IWInterfaces
{
    /// <summary>An add-in event handler: its assembly and action.</summary>
    public interface IWEvent
    {
        string AssemblyName { get; }
        string OnAction { get; }
    }
}
