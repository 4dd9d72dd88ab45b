/*
 * Answers questions about the host Office installation and its OLE link settings. The two
 * OleLinking properties each build an office application object from the current process name and
 * dispose it when done. They report true only when that object exists, says it supports OLE
 * linking, and the matching WOptionsSettings flag is on. The Vendor properties read the registry
 * instead: IsMicrosoft365 matches value names under the current user's licensingnext key against
 * the uninstall subkeys, or scans uninstall entries published by Microsoft Corporation, looking
 * for " 365 " in a display name. IsOffice2019 looks for "2019" in the Click-to-Run
 * ProductReleaseIds value. Every read computes its answer afresh; nothing is cached.
 */
using weldaVo.iwObjects;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace weldaVo.Work.Integration.Objects
{
    public static class WOfficeSettings
    {
        public static class OleLinking
        {
            /// <summary>
            /// Gets the setting whether the OLE link feature is enabled or not.
            /// </summary>
            public static bool FeatureEnabled
            {
                get
                {
                    bool enabled = false;
                    // The using block disposes the application object on every path, and it
                    // accepts a null result from the factory.
                    using (IWOfficeApplication objIWOfficeApplication = WIntegratedAppFactory.CreateOfficeApplicationByName(
                       VelveMexProcess.GetCurrentProcess().ProcessName, true))
                    {
                    // The ?. turns a null application into false rather than an exception, and &&
                    // means the option flag is read only when linking is supported.
                    if (objIWOfficeApplication?.CanSupportOleLinking() == true && WOptionsSettings.OleLinking.FeatureEnabled)
                        {
                            enabled = true;
                        }
                    }

                    return enabled;
                }
            }

            /// <summary>
            /// Gets the setting whether the OLE link options is enabled or not.
            /// </summary>
            public static bool OptionEnabled
            {
                get
                {
                    bool enabled = false;
                    using (IWOfficeApplication objIWOfficeApplication = WIntegratedAppFactory.CreateOfficeApplicationByName(
                       VelveMexProcess.GetCurrentProcess().ProcessName, true))
                    {
                        // Same gate as FeatureEnabled, but it checks the OptionEnabled flag
                        // instead of FeatureEnabled.
                        if (objIWOfficeApplication?.CanSupportOleLinking() == true && WOptionsSettings.OleLinking.OptionEnabled)
                        {
                            enabled = true;
                        }
                    }

                    return enabled;
                }
            }
        }

        public static class Vendor
        {
            /// <summary>
            /// Only the 16.0 licensing key under the current user is read.
            /// </summary>
            const string KEY_PATH_LICENSING_NEXT = @"software\microsoft\office\16.0\common\licensing\licensingnext";
            const string KEY_PATH_UNINSTALL = @"software\microsoft\windows\currentversion\uninstall";

            /// <summary>
            /// Determines whether or not the office is Microsoft 365.
            /// </summary>
            /// <remarks>
            /// This function tries to find whether the office product which the office object model belongs to is Microsoft 365 products or not. 
            /// There is no official API to discover whether office is Microsoft365 or not, so the registry is inspected.
            /// </remarks>
            /// <returns>True if it is Microsoft 365 corresponding to the registry</returns>
            public static bool IsMicrosoft365
            {
                get
                {
                    try
                    {
                        // Reads the 64-bit registry view, so uninstall entries that exist only in
                        // the 32-bit view are not listed here.
                        List<string> subKeyNames = RegistryHandler.GetSubKeyNames(RegistryHive.LocalMachine, RegistryView.Registry64, KEY_PATH_UNINSTALL);
                        // With no uninstall entries there is nothing to match, so false is
                        // returned before the licensing key is read.
                        if (!subKeyNames.Any())
                        {
                            return false;
                        }

                        // check licensingnext list into keyNamesFound
                        List<string> keyNamesFound = RegistryHandler.GetValueNames(RegistryHive.CurrentUser, KEY_PATH_LICENSING_NEXT);

                        if (keyNamesFound.Any())
                        {
                            // Value names starting with any of these labels, in any case, are
                            // skipped; for example "InstalledX" is ignored.
                            string[] labels = new string[] { "migration", "installed", "visio", "project" };

                            foreach (string keyNameFound in keyNamesFound)
                            {
                                // FindIndex gives -1 when no label is a prefix, so only the value
                                // names that are left get matched against the uninstall keys.
                                if (Array.FindIndex(labels, delegate (string s) {
                                    return keyNameFound.StartsWith(s, StringComparison.OrdinalIgnoreCase);
                                }) < 0)
                                {
                                    // Collects uninstall subkeys whose names start with the value
                                    // name, ignoring case; for example, "abc" matches both "abc -
                                    // en-us" and "ABC - de-de".
                                    string[] officeProductCodes = Array.FindAll(subKeyNames.ToArray(), delegate (string s) {
                                        return s.StartsWith(keyNameFound, StringComparison.OrdinalIgnoreCase);
                                    }
                                );

                                    if (officeProductCodes?.Any() == true)
                                    {
                                        string officeProductCode = officeProductCodes[0];
                                        // With several matches, the code prefers the one ending
                                        // with the current UI culture name, both lowercased. With
                                        // culture "de-DE", "abc - de-de" wins over "abc - en-us".
                                        // If none ends that way, the first match is kept.
                                        if (officeProductCodes.Length > 1)
                                        {
                                            string matched = Array.Find(officeProductCodes, delegate (string s) {
                                                return s.ToLowerInvariant().EndsWith(System.Globalization.CultureInfo.CurrentUICulture.Name.ToLowerInvariant());
                                            });


                                            if (!string.IsNullOrEmpty(matched))
                                            {
                                                officeProductCode = matched;
                                            }
                                        }

                                        // A missing DisplayName gives the "" default, which fails
                                        // the check below.
                                        string displayName = RegistryHandler.GetStringValue(RegistryHive.LocalMachine, RegistryView.Registry64
                                        , KEY_PATH_UNINSTALL + "\\" + officeProductCode, "DisplayName", "");

                                        // The spaces on both sides mean that "Microsoft 365 Apps"
                                        // matches, while "Office365" or a name ending in "365"
                                        // does not.
                                        if (displayName.Contains(" 365 "))
                                        {
                                            Log.Debug("Return true, reason: display name containing word 365, value: " + displayName, 0);
                                            // The first matching entry ends the search; later
                                            // value names are not examined.
                                            return true;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            Log.Debug("LicensingNext reg key does not exist. Checking installed apps published by Microsoft.", 0);

                            // Fallback when the licensing key holds no values: every uninstall
                            // entry is checked.
                            foreach (string subKeyName in subKeyNames)
                            {
                                string publisher = RegistryHandler.GetStringValue(RegistryHive.LocalMachine, RegistryView.Registry64
                                    , KEY_PATH_UNINSTALL + "\\" + subKeyName, "Publisher", "");

                                // Equals is an exact, case-sensitive comparison, so a publisher
                                // spelled in another case or with extra text is skipped.
                                if(publisher.Equals("Microsoft Corporation"))
                                {
                                    string displayName = RegistryHandler.GetStringValue(RegistryHive.LocalMachine, RegistryView.Registry64
                                    , KEY_PATH_UNINSTALL + "\\" + subKeyName, "DisplayName", "");

                                    if (displayName.Contains(" 365 "))
                                    {
                                        Log.Debug("Return true, reason: display name containing 365, value: " + displayName, 0);
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                    catch(Exception ex)
                    {
                        // Any exception during the scan is logged as fatal and then falls through
                        // to false.
                        Log.PublishException(ExceptionType.Fatal, ex, string.Empty, 0);
                    }

                    // Reached both when nothing matched and after a caught exception.
                    Log.Debug("Return false, reason: did not find expected reg key value", 0);
                    return false;
                }
            }

            
            /// <summary>
            /// Return whether office version is office 2019.
            /// </summary>
            public static bool IsOffice2019
            {
                get
                {
                    // There is no try block here, so any exception thrown by RegistryHandler
                    // reaches the caller.
                    string productReleaseIds = RegistryHandler.GetStringValue(Registry.LocalMachine,
                        @"SOFTWARE\Microsoft\Office\ClickToRun\Configuration", "ProductReleaseIds", "");

                    // A plain substring test: a missing or empty value gives false, and any value
                    // text containing "2019" gives true.
                    if (!String.IsNullOrEmpty(productReleaseIds) && productReleaseIds.Contains("2019"))
                    {
                        return true;
                    }

                    return false;
                }
            }

        }

    }
}
