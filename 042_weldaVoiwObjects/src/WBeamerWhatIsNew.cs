using System;
using System.IO;
using weldaVo.Utilities;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// The "what is new" page of an update: its address comes with the update information the
    /// agent keeps (LocalAppData\weldaVo\Work\AutoUpdate\updateinfo.json); the page of the last
    /// install is opened in the browser.
    /// </summary>
    public static class WBeamerWhatIsNew
    {
        public static string UpdateInfoFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "weldaVo", "Work", "AutoUpdate", "updateinfo.json");

        /// <summary>The page of the offered build; null when there is no update information or no page.</summary>
        public static string Fetch()
        {
            try
            {
                string page = File.Exists(UpdateInfoFile) ? WJsonConvert.FromJsonString<WIPCUpdateAvailableData>(File.ReadAllText(UpdateInfoFile))?.WhatIsNew : null;
                return string.IsNullOrEmpty(page) ? null : page;
            }
            catch (Exception ex)
            {
                Log.Warn("cannot read the what-is-new page: " + ex.Message);
                return null;
            }
        }

        /// <summary>Opens the page of the last install, else of the offered build.</summary>
        public static void Launch()
        {
            string page = WOptionsSettings.Installer.WhatIsNew ?? Fetch();
            if (string.IsNullOrEmpty(page))
            {
                throw new InvalidOperationException("no what-is-new page");
            }
            VelveMexProcess.Start(page);
        }
    }
}
