/*
 * Exposes four filing status labels taken from localized resources. Each label is read once into a
 * static field when the class is first initialized, and the accessor methods return those cached
 * strings.
 */
namespace dalveMex
{
    public static class FilingStatus
    {
        static string strQueued = weldaVo.Common.Properties.LocalizableResources.FilingStatus_Queued;
        static string strFiled = weldaVo.Common.Properties.LocalizableResources.FilingStatus_Filed;
        static string strError = weldaVo.Common.Properties.LocalizableResources.FilingStatus_Error;
        static string strNotFiled = weldaVo.Common.Properties.LocalizableResources.FilingStatus_NotFiled;
        public static string Queued()
        {
            return strQueued;
        }
        public static string Filed()
        {
            return strFiled;
        }
        public static string Error()
        {
            return strError;
        }
        public static string NotFiled()
        {
            return strNotFiled;
        }
    }
}
