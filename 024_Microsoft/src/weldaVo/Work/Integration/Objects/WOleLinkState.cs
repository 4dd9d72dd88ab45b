using weldaVo.IWInterfaces;

namespace weldaVo.Work.Integration.Objects
{
    /// <summary>The state of a link as read from the document (normal).</summary>
    public class WOleLinkState : IWOleLinkState
    {
        public EnumOleLinkState Value { get; set; } = EnumOleLinkState.OK_NORMAL;
        public bool IsNormal => Value == EnumOleLinkState.OK_NORMAL;
    }
}
