/*
 * Menu states. Visible is 0 and the default.
 */
namespace weldaVo.iwFilePicker
{
    public enum MenuState
    {
        Visible,
        Hidden,
        Expanded,
        Collapsed
    }
}
