/*
 * Menu presenter hook that takes a sender and a string and returns a bool.
 */
namespace weldaVo.iwFilePicker
{
    public interface IMenuPresenterBase
    {
        bool ToggleMenuColor(object sender, string e);
    }
}
