/*
 * Two contracts with matching Begin and Stop calls: one for the spinner control, one for its
 * presenter.
 */
namespace weldaVo.iwFilePicker
{
    public interface IFilePickerSpinner : IFilePickerCtrl
    {
        void Begin();

        void Stop();
    }

    public interface IFilePickerSpinnerPresenter
    {
        void Begin();

        void Stop();
    }
}
