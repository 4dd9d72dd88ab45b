namespace weldaVo.IWInterfaces
{
    /// <summary>State of an OLE link.</summary>
    public interface IWOleLinkState
    {
        bool IsNormal { get; }
        EnumOleLinkState Value { get; }
    }
}
