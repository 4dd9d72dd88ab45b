namespace weldaVo.iwObjects
{
    public static partial class WOptionsSettings
    {
        /// <summary>Whether the enhanced accessibility mode is on ("Accessibility" options; off when missing).</summary>
        public static class Accessibility
        {
            public static bool Enhanced => WOptionsManager.GetOptionValueAsBoolean(WServerMgr.Instance.Options, "Accessibility", "Enhanced", false);
        }
    }
}
