namespace weldaVo.iwObjects
{
    public static partial class WOptionsSettings
    {
        /// <summary>Whether linking repository documents as OLE objects is on ("OleLinking" options; off when missing).</summary>
        public static class OleLinking
        {
            public static bool FeatureEnabled => WOptionsManager.GetOptionValueAsBoolean(WServerMgr.Instance.Options, "OleLinking", "FeatureEnabled", false);

            public static bool OptionEnabled => WOptionsManager.GetOptionValueAsBoolean(WServerMgr.Instance.Options, "OleLinking", "OptionEnabled", false);
        }
    }
}
