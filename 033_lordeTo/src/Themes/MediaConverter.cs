/*
 * Converts colours from System.Drawing form to WPF media form and exposes the active theme's
 * palette as WPF colours. Each palette property reads ThemeManager's colour set when it is
 * accessed, so it follows the theme active at that moment. Values already captured in brushes or
 * defaults do not update. The brush helpers freeze what they build, and GetOrCreateBrush lets a
 * caller keep a lazily built brush in its own field.
 */
using weldaVo.Utilities;
using System.Windows.Media;

namespace lordeTo.Themes
{
    public static class MediaConverter
    {
        public static bool IsLightTheme => ThemeManager.IsLightTheme;
        public static bool IsDarkTheme => ThemeManager.IsDarkTheme;

        public static Color GetMediaColor(System.Drawing.Color drawingColor)
        {
            // Copies the four bytes unchanged, with no colour-space conversion; for example,
            // A=128, R=10, G=20, B=30 becomes a media colour with those same bytes.
            return Color.FromArgb(drawingColor.A, drawingColor.R, drawingColor.G, drawingColor.B);
        }

        public static SolidColorBrush CreateSolidBrush(System.Drawing.Color drawingColor)
        {
            var brush = new SolidColorBrush(GetMediaColor(drawingColor));

            // Freezing makes the brush read-only, which lets WPF skip change tracking and lets the
            // brush be used across threads. A caller that needs to change it must Clone it first.
            brush.Freeze();

            return brush;
        }

        public static SolidColorBrush CreateSolidBrush(Color mediaColor)
        {
            var brush = new SolidColorBrush(mediaColor);

            brush.Freeze();

            return brush;
        }

        /// <summary>
        /// Color is a struct copied on the call, so setting ScA here leaves the caller's colour
        /// untouched. ScA uses a 0 to 1 scale, where 0 is fully transparent and 1 is opaque, and
        /// setting it also updates the byte alpha A.
        /// </summary>
        public static SolidColorBrush CreateSolidBrush(Color mediaColor, float alphaChannel)
        {
            // change the brightness based upon the Alpha channel data passed in.
            mediaColor.ScA = alphaChannel;

            var brush = new SolidColorBrush(mediaColor);

            brush.Freeze();

            return brush;
        }

        /// <summary>
        /// This method is programmed to be getter if the null else getter - the GetOrCreate method will create a new brush if the passed in brush is null and will return the brush passed in.
        /// </summary>
        public static SolidColorBrush GetOrCreateBrush(ref SolidColorBrush? solidBrush, System.Drawing.Color drawingColor)
        {
            // Only the first call with a null field creates the brush. Later calls return the
            // stored brush even when a different drawingColor is passed: a field first filled with
            // red still yields red when called with blue.
            solidBrush ??= CreateSolidBrush(drawingColor);

            return solidBrush;
        }

        /// <summary>
        /// Each access calls ThemeManager again and builds a new Color value; nothing is cached.
        /// </summary>
        public static Color Transparent => GetMediaColor(ThemeManager.FigmaColors.Transparent);
        public static Color WindowClient => GetMediaColor(ThemeManager.FigmaColors.WindowClient);
        public static Color ControlFace => GetMediaColor(ThemeManager.FigmaColors.ControlFace);
        public static Color ControlHovered => GetMediaColor(ThemeManager.FigmaColors.ControlHovered);
        public static Color ControlStroke => GetMediaColor(ThemeManager.FigmaColors.ControlStroke);
        public static Color StrongDefault => GetMediaColor(ThemeManager.FigmaColors.StrongDefault);
        public static Color StrongDisabled => GetMediaColor(ThemeManager.FigmaColors.StrongDisabled);
        public static Color ControlText => GetMediaColor(ThemeManager.FigmaColors.ControlText);
        public static Color TextHovered => GetMediaColor(ThemeManager.FigmaColors.TextHovered);
        public static Color TextPressed => GetMediaColor(ThemeManager.FigmaColors.TextPressed);
        public static Color TextDisabled => GetMediaColor(ThemeManager.FigmaColors.TextDisabled);
        public static Color DisabledText => GetMediaColor(ThemeManager.FigmaColors.DisabledText);
        public static Color AccentText => GetMediaColor(ThemeManager.FigmaColors.AccentText);
        public static Color TextOnAccent => GetMediaColor(ThemeManager.FigmaColors.TextOnAccent);
        public static Color CriticalText => GetMediaColor(ThemeManager.FigmaColors.CriticalText);
        public static Color ItemHighlight => GetMediaColor(ThemeManager.FigmaColors.ItemHighlight);
        public static Color ItemSelected => GetMediaColor(ThemeManager.FigmaColors.ItemSelected);
        public static Color ItemBorder => GetMediaColor(ThemeManager.FigmaColors.ItemBorder);
        public static Color ActiveBorder => GetMediaColor(ThemeManager.FigmaColors.ActiveBorder);
        public static Color InactiveBorder => GetMediaColor(ThemeManager.FigmaColors.InactiveBorder);
        public static Color MenuDefault => GetMediaColor(ThemeManager.FigmaColors.MenuDefault);
        public static Color ScrollSurface => GetMediaColor(ThemeManager.FigmaColors.ScrollSurface);
        public static Color ButtonDefault => GetMediaColor(ThemeManager.FigmaColors.ButtonDefault);
        public static Color ButtonHovered => GetMediaColor(ThemeManager.FigmaColors.ButtonHovered);
        public static Color ButtonPressed => GetMediaColor(ThemeManager.FigmaColors.ButtonPressed);
        public static Color StrokeOuter => GetMediaColor(ThemeManager.FigmaColors.StrokeOuter);
        public static Color StrokeInner => GetMediaColor(ThemeManager.FigmaColors.StrokeInner);
        public static Color CriticalDefault => GetMediaColor(ThemeManager.FigmaColors.CriticalDefault);
        public static Color CriticalBackground => GetMediaColor(ThemeManager.FigmaColors.CriticalBackground);
        public static Color AcrylicBackground => GetMediaColor(ThemeManager.FigmaColors.AcrylicBackground);
        public static Color AccentDefault => GetMediaColor(ThemeManager.FigmaColors.AccentDefault);
        public static Color AccentHovered => GetMediaColor(ThemeManager.FigmaColors.AccentHovered);
        public static Color AccentPressed => GetMediaColor(ThemeManager.FigmaColors.AccentPressed);
        public static Color AccentSelected => GetMediaColor(ThemeManager.FigmaColors.AccentSelected);
        /// <summary>
        /// The light theme uses ItemBorder, and any other state, including dark, uses ActiveBorder;
        /// IsDarkTheme is not consulted.
        /// </summary>
        public static Color SwitchBorder => IsLightTheme ? ItemBorder : ActiveBorder;

    }
}
