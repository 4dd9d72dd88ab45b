/*
 * Defines the kinds of link and the contract for running a link or checking its execution status
 * from context items.
 */
using Com.weldaVo.iwCommandUtilities;
using weldaVo.IWInterfaces;

namespace weldaVo.iwlBackground
{
    public enum EWorkLinkType { None, Iwl, PostIwl }

    public interface ILinkService
    {
        bool ExecuteLink(EWorkLinkType linkType, IWContextItems context);
        bool CheckExecutionStatus(IWContextItems context);
    }
}
