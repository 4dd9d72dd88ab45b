/*
 * Shows security for an IWObject asynchronously with a cancellation token, and keeps the current
 * object.
 */
namespace weldaVo.iwFilePicker
{
    using System.Threading;
    using System.Threading.Tasks;

    using global::weldaVo.IWInterfaces;

    public interface IFilePickerSecurityPresenter
    {
        IWObject CurrentObject
        {
            get; set;
        }

        Task ViewSecurity(IWObject iWObject, CancellationToken token);
    }
}
