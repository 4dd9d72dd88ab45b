/*
 * Kinds of profile field control. Text is 0 and the default.
 */
namespace weldaVo.iwFilePicker.ProfilePanel
{
    public enum ProfileControlType
    {
        Text,
        Static,
        DateTime,
        Boolean,
        BooleanEx,
        ComBox,
        Security,
        EditableSecurity,
        Email,
        Location,
        ExtendedTextBox,
    }
}
