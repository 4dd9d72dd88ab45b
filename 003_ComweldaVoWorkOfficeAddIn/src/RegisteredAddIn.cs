/*
 * Records which COM add-ins an Office application has loaded and writes them to a per-application
 * JSON file in a local cache folder, logging the list through WProdCloudLog whenever it is new,
 * has changed or is older than the grace period. RegisteredAddIn is the serialized record of one
 * add-in, and ConfigurationChecker gathers these from a COMAddIns collection, serializes them and
 * compares the text with the saved file. Work starts from LaunchVerificationOfAddInList, which
 * runs it on a thread-pool task, and it is skipped when the CollectAddInConfiguration option holds
 * anything other than Y.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Office.Core;
using Newtonsoft.Json;

using weldaVo.iwObjects;
using weldaVo.Utilities;

namespace Com.weldaVo.WorkOfficeAddIn
{
    /// <summary>
    /// One add-in entry; the JsonProperty names fix the keys used in the saved JSON, so renaming
    /// them makes every saved file compare as changed.
    /// </summary>
    public class RegisteredAddIn
    {
        [JsonProperty("progId")]
        public string ProgId { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("guid")]
        public string Guid { get; set; }

        public RegisteredAddIn(string progId, string description, string addinGuid)
        {
            ProgId = progId;
            Description = description;
            Guid = addinGuid;
        }

        public RegisteredAddIn(COMAddIn officeAddin)
            : this(officeAddin.ProgId, officeAddin.Description, officeAddin.Guid)
        {
        }

        public override string ToString()
        {
            return $"ProgId: {ProgId}, Description: {Description}, Guid: {Guid}";
        }
    }

    public static class ConfigurationChecker
    {
        private static string[] _officeApps =
        {
            "outlook",
            "winword",
            "excel",
            "powerpnt",
            "visio",
            "winproj"
        };

        /// <summary>
        /// Null until CacheFolder first expands the path.
        /// </summary>
        private static string _cacheFolder = null;

        /// <summary>
        /// Age in days after which the saved file is logged and rewritten even when unchanged.
        /// </summary>
        public const int GracePeriodInDays = 30;

        /// <summary>
        /// Expands %LocalAppData% once and reuses the result on later calls.
        /// </summary>
        public static string CacheFolder
        {
            get
            {
                if (_cacheFolder == null)
                    _cacheFolder = Environment.ExpandEnvironmentVariables(@"%LocalAppData%\weldaVo\Work\Cache");

                return _cacheFolder;
            }
        }

        /// <summary>
        /// Returns true when the option is absent, and otherwise only when its value is "Y" in any
        /// case.
        /// </summary>
        private static bool ShouldCheckOfficeAddIns()
        {
            // Take the default value if the setting is not present in the configuration
            const string optionValueDefault = null;
            string optionValue = WOptionsManager.GetOptionValue(
                WServerMgr.Instance.Options,
                "common",
                "CollectAddInConfiguration",
                optionValueDefault);

            // Make minimum intrusion if the setting is missing
            if (optionValue is null)
                return true;

            return string.Equals(optionValue, "Y", StringComparison.OrdinalIgnoreCase);
        }

        private static void LogAddInConfiguration(string officeApp, IReadOnlyList<RegisteredAddIn> addinList)
        {
            WProdCloudLog.Info($"Logging the office add-in configuration for '{officeApp}'");
            foreach (var addin in addinList)
            {
                WProdCloudLog.Info($"{addin}");
            }
        }

        private static void VerifyAddInList(
            string officeApp,
            IReadOnlyList<RegisteredAddIn> addinList,
            string currentConfig,
            string jsonFilePath)
        {
            // The saved file's text is the baseline; the list is logged only when it differs, or
            // when the file is missing or older than 30 days.
            if (File.Exists(jsonFilePath))
            {
                Log.Debug($"The add-in configuration file for '{officeApp}' is present");

                var gracePeriod = TimeSpan.FromDays(GracePeriodInDays);

                DateTime currentTime = DateTime.Now;
                DateTime configFileModificationTime = File.GetLastWriteTime(jsonFilePath);

                // For example, a file written 10 days ago is compared, while one written 31 days
                // ago is rewritten without comparing, which refreshes its write time.
                if ((currentTime - configFileModificationTime) < gracePeriod)
                {
                    var savedConfig = File.ReadAllText(jsonFilePath);
                    // An ordinal, case-sensitive comparison of the whole JSON text, so any change
                    // in order or formatting counts as a change.
                    if (string.Equals(currentConfig, savedConfig))
                    {
                        Log.Debug("The add-in configuration has not been changed");
                        return;
                    }

                    Log.Debug("The add-in configuration has been changed");
                    LogAddInConfiguration(officeApp, addinList);
                    File.WriteAllText(jsonFilePath, currentConfig);
                }
                else
                {
                    Log.Debug("The add-in configuration file is older than one month");
                    Log.Debug($"Recreating '{jsonFilePath}'");

                    LogAddInConfiguration(officeApp, addinList);
                    File.WriteAllText(jsonFilePath, currentConfig);
                }
            }
            else
            {
                Log.Debug($"The add-in configuration file for '{officeApp}' is missing");
                Log.Debug($"Creating '{jsonFilePath}'");

                LogAddInConfiguration(officeApp, addinList);
                File.WriteAllText(jsonFilePath, currentConfig);
            }
        }

        /// <summary>
        /// Serializes the list with indentation and stores it as "&lt;app&gt;-addin-config.json",
        /// e.g. "excel-addin-config.json", creating the cache folder if needed.
        /// </summary>
        public static void VerifyAddInList(string officeApp, IReadOnlyList<RegisteredAddIn> addinList)
        {
            var addinListJson = JsonConvert.SerializeObject(addinList, Formatting.Indented);
            var fileName = $"{officeApp}-addin-config.json";
            var configFilePath = Path.Combine(CacheFolder, fileName);

            if (!Directory.Exists(CacheFolder))
                Directory.CreateDirectory(CacheFolder);

            VerifyAddInList(officeApp, addinList, addinListJson, configFilePath);
        }

        /// <summary>
        /// Checks the option first, so nothing is read from the COM collection when collection is
        /// turned off.
        /// </summary>
        public static void VerifyAddInList(string officeApp, COMAddIns officeAddins)
        {
            if (!ShouldCheckOfficeAddIns())
            {
                Log.Debug($"Skipping verification of '{officeApp}' addins as configured");
                return;
            }

            var addinList = new List<RegisteredAddIn>();

            foreach (COMAddIn officeAddin in officeAddins)
            {
                var addin = new RegisteredAddIn(officeAddin);
                addinList.Add(addin);
            }

            VerifyAddInList(officeApp, addinList);
        }

        public static void LaunchVerificationOfAddInList(string officeApp, COMAddIns officeComAddins)
        {
            // Returns at once without waiting, so the caller never blocks on file or log work.
            System.Threading.Tasks.Task.Run(() => VerifyAddInList(officeApp, officeComAddins));
        }
    }
}
