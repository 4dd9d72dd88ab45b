using weldaVo.iwObjects;

namespace weldaVo.Work.Integration.Objects
{
    /// <summary>Server options the Office integration reads.</summary>
    public static class WOfficeUtil
    {
        /// <summary>A value of the "common" option group, e.g. iwFirmID.</summary>
        public static string GetCommonOptionValue(string optionKey, string defaultValue = null)
        {
            return WOptionsManager.GetOptionValue(WServerMgr.Instance.Options, "common", optionKey, defaultValue);
        }
    }
}
