/*
 * Shows profiles for an IWObject asynchronously with a cancellation token, and holds the current
 * object and an offline flag.
 */
namespace weldaVo.iwFilePicker
{
    using global::weldaVo.IWInterfaces;

    using System.Threading;
    using System.Threading.Tasks;

    public interface IFilePickerProfilesPresenter
    {
        IWObject CurrentObject
        {
            get; set;
        }

        Task ViewProfiles(IWObject iWObject, CancellationToken token);

        bool OfflineMode
        {
            get; set;
        }
    }
}
