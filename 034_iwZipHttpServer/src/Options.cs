/*
 * Reports whether the common option iwUseweldaVoDriveForOfflineStorage equals exactly Y, with N as
 * the default when it is unset.
 */
using weldaVo.iwObjects;

namespace iwZipHttpServer
{
    public static class Options
    {
        public static bool UseweldaVoDriveForStorage
        {
            get
            {
                return "Y" == WOptionsManager.GetOptionValue(WServerMgr.Instance.Options, "common", "iwUseweldaVoDriveForOfflineStorage", "N");
            }
        }
    }
}
