/*
 * Reports whether Windows apps are set to the dark theme and hands out one of two fixed colour
 * palettes to match. IsDarkTheme reads the user's Personalize registry value on every access with
 * no caching, so IsLightTheme and FigmaColors follow a theme switch on their next call. The
 * palettes are two static ThemeColors instances whose properties are set once, by object
 * initializers inside the class, and are shared by all callers.
 */
using System;
using System.Drawing;
using Microsoft.Win32;

namespace weldaVo.Utilities
{
    /// <summary>
    /// The current Windows app theme (light or dark, read from the user's Personalize settings) and
    /// the palette of named colours for it.
    /// </summary>
    public static class ThemeManager
    {
        private const string PersonalizeKey = @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";
        private const string AppsUseLightThemeValue = "AppsUseLightTheme";

        /// <summary>
        /// The theme is dark only when AppsUseLightTheme is a DWORD holding 0; a missing key or
        /// value, a non-DWORD value or any other number counts as light.
        /// </summary>
        public static bool IsDarkTheme
        {
            get
            {
                try
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(PersonalizeKey))
                    {
                        object value = key?.GetValue(AppsUseLightThemeValue);
                        return value is int light && light == 0;
                    }
                }
                catch (Exception)
                {
                    // Any registry failure also falls back to light.
                    return false;
                }
            }
        }

        /// <summary>
        /// The plain negation makes every fallback case of IsDarkTheme read as light here.
        /// </summary>
        public static bool IsLightTheme => !IsDarkTheme;

        /// <summary>
        /// Returns the shared instance itself, so callers can compare it by reference; each access
        /// reads the registry once.
        /// </summary>
        public static ThemeColors FigmaColors => IsDarkTheme ? ThemeColors.Dark : ThemeColors.Light;
    }

    /// <summary>One theme's named colours.</summary>
    public class ThemeColors
    {
        /// <summary>
        /// Colours come from FromArgb's three-argument form, so they have full alpha; only
        /// Transparent has zero alpha. Here AccentDefault, AccentText and ActiveBorder share (0,
        /// 95, 184), and TextOnAccent is (255, 255, 255).
        /// </summary>
        public static readonly ThemeColors Light = new ThemeColors
        {
            Transparent = Color.Transparent,
            WindowClient = Color.FromArgb(255, 255, 255),
            ControlFace = Color.FromArgb(251, 251, 251),
            ControlHovered = Color.FromArgb(246, 246, 246),
            ControlStroke = Color.FromArgb(138, 138, 138),
            StrongDefault = Color.FromArgb(95, 95, 95),
            StrongDisabled = Color.FromArgb(191, 191, 191),
            ControlText = Color.FromArgb(27, 27, 27),
            TextHovered = Color.FromArgb(0, 72, 133),
            TextPressed = Color.FromArgb(0, 53, 102),
            TextDisabled = Color.FromArgb(160, 160, 160),
            DisabledText = Color.FromArgb(160, 160, 160),
            AccentText = Color.FromArgb(0, 95, 184),
            TextOnAccent = Color.FromArgb(255, 255, 255),
            CriticalText = Color.FromArgb(196, 43, 28),
            ItemHighlight = Color.FromArgb(232, 240, 250),
            ItemSelected = Color.FromArgb(204, 224, 245),
            ItemBorder = Color.FromArgb(229, 229, 229),
            ActiveBorder = Color.FromArgb(0, 95, 184),
            InactiveBorder = Color.FromArgb(204, 204, 204),
            MenuDefault = Color.FromArgb(249, 249, 249),
            ScrollSurface = Color.FromArgb(240, 240, 240),
            ButtonDefault = Color.FromArgb(251, 251, 251),
            ButtonHovered = Color.FromArgb(243, 243, 243),
            ButtonPressed = Color.FromArgb(235, 235, 235),
            StrokeOuter = Color.FromArgb(229, 229, 229),
            StrokeInner = Color.FromArgb(255, 255, 255),
            AccentDefault = Color.FromArgb(0, 95, 184),
            AccentHovered = Color.FromArgb(0, 84, 163),
            AccentPressed = Color.FromArgb(0, 72, 140),
            AccentSelected = Color.FromArgb(0, 103, 192),
            AcrylicBackground = Color.FromArgb(243, 243, 243),
            CriticalBackground = Color.FromArgb(253, 231, 233),
            CriticalDefault = Color.FromArgb(196, 43, 28),
        };

        /// <summary>
        /// Uses the same names as Light, so code can switch palettes without other changes. Here
        /// AccentDefault, AccentText and ActiveBorder share (96, 205, 255), and TextOnAccent is (0,
        /// 0, 0).
        /// </summary>
        public static readonly ThemeColors Dark = new ThemeColors
        {
            Transparent = Color.Transparent,
            WindowClient = Color.FromArgb(32, 32, 32),
            ControlFace = Color.FromArgb(45, 45, 45),
            ControlHovered = Color.FromArgb(50, 50, 50),
            ControlStroke = Color.FromArgb(154, 154, 154),
            StrongDefault = Color.FromArgb(205, 205, 205),
            StrongDisabled = Color.FromArgb(93, 93, 93),
            ControlText = Color.FromArgb(255, 255, 255),
            TextHovered = Color.FromArgb(153, 235, 255),
            TextPressed = Color.FromArgb(118, 185, 237),
            TextDisabled = Color.FromArgb(120, 120, 120),
            DisabledText = Color.FromArgb(120, 120, 120),
            AccentText = Color.FromArgb(96, 205, 255),
            TextOnAccent = Color.FromArgb(0, 0, 0),
            CriticalText = Color.FromArgb(255, 153, 164),
            ItemHighlight = Color.FromArgb(55, 55, 55),
            ItemSelected = Color.FromArgb(65, 65, 65),
            ItemBorder = Color.FromArgb(61, 61, 61),
            ActiveBorder = Color.FromArgb(96, 205, 255),
            InactiveBorder = Color.FromArgb(80, 80, 80),
            MenuDefault = Color.FromArgb(44, 44, 44),
            ScrollSurface = Color.FromArgb(40, 40, 40),
            ButtonDefault = Color.FromArgb(45, 45, 45),
            ButtonHovered = Color.FromArgb(50, 50, 50),
            ButtonPressed = Color.FromArgb(39, 39, 39),
            StrokeOuter = Color.FromArgb(48, 48, 48),
            StrokeInner = Color.FromArgb(29, 29, 29),
            AccentDefault = Color.FromArgb(96, 205, 255),
            AccentHovered = Color.FromArgb(90, 186, 231),
            AccentPressed = Color.FromArgb(83, 167, 206),
            AccentSelected = Color.FromArgb(108, 210, 255),
            AcrylicBackground = Color.FromArgb(44, 44, 44),
            CriticalBackground = Color.FromArgb(68, 39, 38),
            CriticalDefault = Color.FromArgb(255, 153, 164),
        };

        /// <summary>
        /// Private setters leave the object initializers of Light and Dark as the only writers, so
        /// neither palette changes after the type is initialized. The class declares no
        /// constructor, so its implicit public one gives an instance with every colour at
        /// Color.Empty.
        /// </summary>
        public Color Transparent { get; private set; }
        public Color WindowClient { get; private set; }
        public Color ControlFace { get; private set; }
        public Color ControlHovered { get; private set; }
        public Color ControlStroke { get; private set; }
        public Color StrongDefault { get; private set; }
        public Color StrongDisabled { get; private set; }
        public Color ControlText { get; private set; }
        public Color TextHovered { get; private set; }
        public Color TextPressed { get; private set; }
        public Color TextDisabled { get; private set; }
        /// <summary>
        /// Holds the same value as TextDisabled in both palettes: (160, 160, 160) in Light and
        /// (120, 120, 120) in Dark.
        /// </summary>
        public Color DisabledText { get; private set; }
        public Color AccentText { get; private set; }
        public Color TextOnAccent { get; private set; }
        /// <summary>
        /// Equals CriticalDefault in each palette.
        /// </summary>
        public Color CriticalText { get; private set; }
        public Color ItemHighlight { get; private set; }
        public Color ItemSelected { get; private set; }
        public Color ItemBorder { get; private set; }
        public Color ActiveBorder { get; private set; }
        public Color InactiveBorder { get; private set; }
        public Color MenuDefault { get; private set; }
        public Color ScrollSurface { get; private set; }
        /// <summary>
        /// Equals ControlFace in both palettes; in Dark, ButtonHovered also equals ControlHovered.
        /// </summary>
        public Color ButtonDefault { get; private set; }
        public Color ButtonHovered { get; private set; }
        public Color ButtonPressed { get; private set; }
        /// <summary>
        /// Equals ItemBorder in Light at (229, 229, 229); in Dark they differ, (48, 48, 48) against
        /// (61, 61, 61).
        /// </summary>
        public Color StrokeOuter { get; private set; }
        public Color StrokeInner { get; private set; }
        public Color AccentDefault { get; private set; }
        public Color AccentHovered { get; private set; }
        public Color AccentPressed { get; private set; }
        public Color AccentSelected { get; private set; }
        /// <summary>
        /// Matches MenuDefault in Dark at (44, 44, 44) and ButtonHovered in Light at (243, 243,
        /// 243).
        /// </summary>
        public Color AcrylicBackground { get; private set; }
        public Color CriticalBackground { get; private set; }
        public Color CriticalDefault { get; private set; }
    }
}
