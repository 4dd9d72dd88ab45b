/*
 * Fixed font sizes shared by controls; each getter returns a constant unaffected by theme.
 */
namespace lordeTo.Themes
{
    public static class SizeConverter
    {
        public static double TextFontSize => 16;
        public static double LabelFontSize => 16;
        public static double TitleFontSize => 20;
        public static double UserControlLevelFontSize => 12;
    }
}
