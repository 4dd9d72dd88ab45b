namespace iwForms
{
    /// <summary>The options the client's forms share.</summary>
    public static class Options
    {
        /// <summary>The UI language name, e.g. "en-US": the one set in the client settings, else the user's.</summary>
        public static string Locale
        {
            get { return weldaVo.Utilities.Locale.CustomUICulture?.Name ?? weldaVo.Utilities.Locale.GetUserDefaultUILanguageName(); }
        }
    }
}
