/*
 * Adds only a protection check to the shared Office document contract.
 */
namespace weldaVo.IWInterfaces
{
    /// <summary>A PowerPoint presentation.</summary>
    public interface IWPowerPointDocument : IWOfficeDocument
    {
        bool IsProtected();
    }
}
