namespace weldaVo.IWInterfaces
{
    /// <summary>A document linked into another one.</summary>
    public interface IWPartialDocument : IWDocument
    {
        bool AlwaysLatest { set; }
    }
}
