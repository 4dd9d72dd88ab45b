using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    public static partial class WOptionsSettings
    {
        /// <summary>The Office integration's settings.</summary>
        public static class Office
        {
            /// <summary>The location the Office dialogs start in (option Office/LastLocation, an id such as "DB1!12"), on the given server; null when none is set.</summary>
            public static IWObject GetLastLocation(string serverName)
            {
                string id = WOptionsManager.GetOptionValue(WServerMgr.Instance.Options, "Office", "LastLocation", null);
                return string.IsNullOrEmpty(id) ? null : WObject.FromID(id, serverName);
            }
        }
    }
}
