namespace weldaVo.iwObjects
{
    public static partial class WOptionsSettings
    {
        /// <summary>How the repository footer field is formatted ("footer" options); empty or 0 keeps the document's own.</summary>
        public static class Footer
        {
            public static string FontName => WOptionsManager.GetOptionValue(WServerMgr.Instance.Options, "footer", "FontName", string.Empty);

            public static int FontSize => WOptionsManager.GetOptionValueAsInt(WServerMgr.Instance.Options, "footer", "FontSize", 0);

            public static string Alignment => WOptionsManager.GetOptionValue(WServerMgr.Instance.Options, "footer", "Alignment", string.Empty);
        }
    }
}
