/*
 * Kinds of input control. None is 0, so it is also the default value.
 */
namespace weldaVo.iwFilePicker.AdvancedSearch.Controls
{
    public enum ControlType
    {
        None,
        Text,
        Numeric,
        Boolean,
        Date,
        Multiple
    }
}
