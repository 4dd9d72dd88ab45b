// Stand-in for the MAPI wrapper library's paging cursor interface.
namespace Interop.MIVONOR
{
    /// <summary>Where a paged read of a folder's messages stands.</summary>
    public interface IMAPIExCursor
    {
        void Detach();
    }
}
