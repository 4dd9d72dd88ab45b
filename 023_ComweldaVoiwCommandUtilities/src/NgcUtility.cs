/*
 * Decides whether a document or URL can be handled through the m365 co-authoring route, and
 * supports the UI around that decision. The "EnableMicrosoft365forthedesktop" option in section
 * "common" sets the mode, and the mode helpers and GetNgcIntegrationConfig each re-read it on
 * every call. CanOpenInNgc combines that mode with the document's operation, size, extension and
 * checkout state, using HandleDocumentCheckout for the last step. URL checks filter by extension
 * first and then call IsNgcFile, which looks for the route segment and builds a WNgcFile under a
 * shared lock. The remaining members show warning dialogs, read and write the default ribbon tab
 * in the current user's registry, and clamp the save retry count.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using weldaVo.Common.Properties;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;

namespace Com.weldaVo.iwCommandUtilities
{
    public static class NgcUtility
    {
        /// <summary>
        /// Shared monitor that serializes construction of WNgcFile in IsNgcFile; nothing else in
        /// this class takes it.
        /// </summary>
        private static readonly object Lock = new object();

        private const string ROUTE_PREFIX = "m365";
        private const string MS_WORD = "ms-word";
        private const string MS_EXCEL = "ms-excel";
        private const string MS_POWERPOINT = "ms-powerpoint";
        /// <summary>
        /// 1024^3 = 1,073,741,824 bytes; CanOpenInNgc rejects only sizes strictly greater than
        /// this, so a file of exactly this size still passes.
        /// </summary>
        private const int MAX_FILE_SIZE = 1024 * 1024 * 1024; // 1GB in size

        /// <summary>
        /// Lower-case extensions without the dot that are accepted for co-authoring; every entry is
        /// also an OfficeSchemes key, but not the other way round, so "doc" has a scheme yet is not
        /// supported.
        /// </summary>
        private static readonly string[] SupportedExtensions = { "docx", "xlsx", "xlsm", "xlsb", "pptx", "ppsx" };
        /// <summary>
        /// The dictionary uses the default case-sensitive comparer, so lookups depend on
        /// GetOfficeScheme lowercasing the extension and stripping the dot first.
        /// </summary>
        private static readonly Dictionary<string, string> OfficeSchemes = new Dictionary<string, string>
        {
            {"doc", MS_WORD },
            {"docx", MS_WORD },
            {"dot", MS_WORD },
            {"dotx", MS_WORD },
            {"xls", MS_EXCEL },
            {"xlsx", MS_EXCEL },
            {"xlsm", MS_EXCEL },
            {"xlsb", MS_EXCEL },
            {"xlt", MS_EXCEL },
            {"xltx", MS_EXCEL },
            {"ppt", MS_POWERPOINT },
            {"pptx", MS_POWERPOINT },
            {"pps", MS_POWERPOINT },
            {"ppsx", MS_POWERPOINT },
            {"vsd", "ms-visio" },
            {"vsdx", "ms-visio" },
            {"mpp", "ms-project" }
        };
        /// <summary>
        /// Returns true if the file is NGC type false otherwise.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="ngcFile"></param>
        /// <returns></returns>
        public static bool IsNgcFile(string fileName, out IWNgcFile ngcFile)
        {
            Log.TraceEnter(0);
            ngcFile = null;
            // Anything UrlUtil does not accept as a URL is rejected before the route check, so
            // plain file paths return false here.
            if (string.IsNullOrEmpty(fileName) || !UrlUtil.IsValidURL(fileName, false))
            {
                Log.TraceExit("false", 0);
                return false;
            }
            if (fileName.IndexOf($"/{ROUTE_PREFIX}", StringComparison.OrdinalIgnoreCase) < 0)
            {
                Log.TraceExit("false", 0);
                return false;
            }
            lock (Lock)
            {
                // The Uri constructor throws on strings it cannot parse, and that exception
                // propagates out of this method.
                var uri = new Uri(fileName);
                ngcFile = new WNgcFile(uri);
            }

            Log.TraceExit(fileName ?? "", 0);
            // Reaching this line means construction completed, and a constructor result is never
            // null, so the result here is true.
            return ngcFile != null;
        }

        public static bool IsValidM365Url(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return false;
            }
            if (!Uri.TryCreate(url, UriKind.Absolute, out _))
            {
                return false;
            }
            // Takes the text after the last dot of the URL and lowercases it, for example
            // ".../Report.XLSX" gives "xlsx".
            var extension = Path.GetExtension(url).TrimStart(new []{ '.' }).ToLowerInvariant();
            if (!SupportedExtensions.Contains(extension))
            {
                return false;
            }
            // The full route check runs only after the extension filter, and it also requires a
            // valid URL and the m365 segment.
            return IsNgcFile(url, out _);
        }

        public static string GetOfficeScheme(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return string.Empty;
            }
            // Covers more extensions than SupportedExtensions; a missing or unknown extension
            // yields an empty string, not null.
            var extension = Path.GetExtension(fileName).TrimStart(new[]{ '.' }).ToLowerInvariant();
            if (!OfficeSchemes.TryGetValue(extension, out var scheme))
            {
                return string.Empty;
            }
            return scheme;
        }

        public static bool IsSupportedNgcFile(string extension)
        {
            // Accepts the extension with or without leading dots and in any case, so ".DOCX"
            // becomes "docx" and matches.
            return !string.IsNullOrEmpty(extension) &&
                   SupportedExtensions.Contains(extension.TrimStart(new[] { '.' }).ToLower());
        }
        /// <summary>
        /// Checks if the m365 for desktop is disabled.
        /// </summary>
        /// <returns></returns>
        /// <remarks> Options values added in common mock will considered, at present it contains only single section common
        /// There can be chance for the change in options in the future but still the folder hierarchy will be in place</remarks>
        public static bool IsM365ForDesktopDisabled()
        {
            string ngcOption = WOptionsManager.GetOptionValue(WServerMgr.Instance.Options, "common", "EnableMicrosoft365forthedesktop", "disabled");
            // Either enabled mode means not disabled; any other value, including the default
            // "disabled" or an unrecognized string, counts as disabled.
            if (IsM365ForDesktopEnabledAsDefault() || IsExclusiveCheckoutAsDefault())
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Checks if the m365 for desktop is enabled as not default.
        /// </summary>
        /// <returns></returns>
        public static bool IsM365ForDesktopEnabledAsDefault()
        {
            string ngcOption = WOptionsManager.GetOptionValue(WServerMgr.Instance.Options, "common", "EnableMicrosoft365forthedesktop", "disabled");
            // The stored value is trimmed and compared ignoring case, so "
            // enable-m365forthedesktopasdefault " matches, and a null or empty value never does.
            return !string.IsNullOrEmpty(ngcOption) && 
                   string.Equals(ngcOption.Trim(), "Enable-M365forthedesktopAsDefault".Trim(), StringComparison.OrdinalIgnoreCase);
        }
        public static bool IsExclusiveCheckoutAsDefault()
        {
            string ngcOption = WOptionsManager.GetOptionValue(WServerMgr.Instance.Options, "common", "EnableMicrosoft365forthedesktop", "disabled");
            return !string.IsNullOrEmpty(ngcOption) &&
                   string.Equals(ngcOption.Trim(), "Enable-ExclusiveCheckoutAsDefault".Trim(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Checks run in a fixed order: an active co-authoring context overrides everything, then
        /// the global mode, then operation and size limits, then the extension, and last the
        /// checkout state unless bCheckCheckedOut is false.
        /// </summary>
        public static bool CanOpenInNgc(IWDocument wDocument, IWEnumAttemptFileOperation fileOperation, bool bCheckCheckedOut = true)
        {
            //reject open in backstage when NGC session is active 
            if (NgCoAuthoringContext.Context != null)
            {
                // While a session exists, opening is allowed only during its co-authoring save,
                // whatever the mode, size or extension.
                return NgCoAuthoringContext.Context.InCoAuthoringSave;
            }
            if (IsM365ForDesktopDisabled())
            {
                return false;
            }  
            // Only plain open and open-for-save operations qualify; a null document is rejected
            // before its Size is read.
            if (wDocument == null
                || (fileOperation != IWEnumAttemptFileOperation.kActionOpen && fileOperation != IWEnumAttemptFileOperation.kActionOpenForSave)
                || wDocument.Size > MAX_FILE_SIZE)
            {
                return false;
            }
            if (!bCheckCheckedOut)
            {
                return IsSupportedNgcFile(wDocument.DocExtension);
            }
            // The && short-circuits, so checkout handling runs only for supported extensions.
            return IsSupportedNgcFile(wDocument.DocExtension) && HandleDocumentCheckout(wDocument);
        }

        /// <summary>
        /// If the document is not checked out, M365-default mode allows it and exclusive-checkout
        /// mode denies it. If it is checked out, either enabled mode allows it only when the lock
        /// status is a share lock. Every other combination returns false.
        /// </summary>
        private static bool HandleDocumentCheckout(IWDocument wDocument)
        {
            if (!wDocument.IsCheckedOut)
            {
                if (IsExclusiveCheckoutAsDefault())
                {
                    return false;
                }
                if (IsM365ForDesktopEnabledAsDefault())
                {
                    return true;
                }
            }
            else
            {     
                if (IsM365ForDesktopEnabledAsDefault() || IsExclusiveCheckoutAsDefault())
                {
                    return IsShareLock(wDocument);
                }
            }
            return false;
        }

        public static bool IsShareLock(IWDocument wDocument)
        {            
            // The locked_status attribute is compared as text, and "N" counts as a share lock in
            // any case; a null document or attribute yields false.
            var lockType = wDocument?.GetAttributeValueByID(WSProfileAttributeID.kAttrIDlocked_status)?.ToString();
            return !string.IsNullOrEmpty(lockType) && string.Compare(lockType, "N", StringComparison.OrdinalIgnoreCase) == 0;
        }

        public static bool IsExclusiveLock(IWDocument wDocument)
        {            
            // Same lookup as IsShareLock, but matches "E".
            var lockType = wDocument?.GetAttributeValueByID(WSProfileAttributeID.kAttrIDlocked_status)?.ToString();//PQ locked_status
            return !string.IsNullOrEmpty(lockType) && string.Compare(lockType, "E", StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// With no checkout info the lock is allowed. A non-exclusive request needs only that the
        /// document be checked out by this user on this device. An exclusive request needs exactly
        /// one listed co-author, matching the login user's full name ignoring case.
        /// </summary>
        public static bool CanLockDocument(IWDocument wDocument, bool exclusiveLock)
        {
            Log.TraceEnter($"{nameof(exclusiveLock)} = {exclusiveLock}");
            try
            {
                var info = wDocument.Server.RestAgency.DocumentAgent.GetDocumentCheckoutInfo(wDocument);
                if (info == null)
                {
                    // not checked out or even collaborated
                    return true;
                }
                if (!exclusiveLock)
                {
                    if (!wDocument.IsDocumentCheckedOutByMeAtThisDevice)
                    {
                        return false;
                    }
                    return true;
                }

                if (info.co_authors == null || info.co_authors.Length == 0)
                {
                    //Should never hit;
                    return true;
                }
                if (info.co_authors.Length > 1)
                {
                    return false; // multiple active users
                }
                // For example, two co-authors deny the request, while a single co-author "X"
                // matches a login full name of "x".
                var activeUser = info.co_authors[0];
                return !string.IsNullOrEmpty(activeUser) && string.Equals(activeUser, wDocument.Server.LoginUser.full_name, StringComparison.OrdinalIgnoreCase);
            }
            finally
            {
                // Runs on every return path, so the trace enter and exit stay paired.
                Log.TraceExit();
            }
        }

		// Implements LRUV2-390: NGC integration errors
        public static DialogResult ShowTypeWarningMessage(IWin32Window owner)
        {
            // All four dialog helpers follow the same pattern: build a model with only a close
            // button, show it for owner, dispose the form, and return the captured result.
            var viewModel = new MessageBoxViewModel
            {
                Message = LocalizableResources.IDS_COAUTHORING_NOT_AVAILABLE,
                Details = LocalizableResources.IDS_NOT_SUPPORTED_FILE_TYPE,
                AdditionalInformation = LocalizableResources.IDS_CONVERT_SUPPORTED_TYPE,
                ShowOkButton = false,
                CancelButtonText = LocalizableResources.labelClose,
            };
            var tmpMessageBox = iwMessageBox1.CreateInstance(viewModel);
            var result = tmpMessageBox.ShowForm(owner);
            tmpMessageBox.DisposeForm();
            return result;
        }

        // Implements LRUV2-390: NGC integration errors
        public static DialogResult ShowSizeWarningMessage(IWin32Window owner)
        {
            var viewModel = new MessageBoxViewModel
            {
                Message = LocalizableResources.IDS_COAUTHORING_NOT_AVAILABLE,
                Details = LocalizableResources.IDS_SIZE_1GB,
                AdditionalInformation = LocalizableResources.IDS_REDUCE_SIZE,
                ShowOkButton = false,
                CancelButtonText = LocalizableResources.labelClose,
            };
            var tmpMessageBox = iwMessageBox1.CreateInstance(viewModel);
            var result = tmpMessageBox.ShowForm(owner);
            tmpMessageBox.DisposeForm();
            return result;
        }

        // Implements LRUV2-390: NGC integration errors
        public static DialogResult ShowLockWarningMessage(IWin32Window owner, string warning = null)
        {
            // A non-empty warning replaces the default headline, while the details still describe
            // the multiple-user case.
            var viewModel = new MessageBoxViewModel
            {
                Message = string.IsNullOrEmpty(warning) ? LocalizableResources.IDS_CANNOT_CHECKOUT : warning,
                Details =  LocalizableResources.IDS_MULTIPLE_USERS_IN_DOCUMENT ,
                AdditionalInformation =LocalizableResources. IDS_ONLY_ONE_ACTIVE_USER, 
                ShowOkButton = false,
                CancelButtonText = LocalizableResources.labelClose,
            };
            var tmpMessageBox = iwMessageBox1.CreateInstance(viewModel);
            var result = tmpMessageBox.ShowForm(owner);
            tmpMessageBox.DisposeForm();
            return result;
        }

        /// <summary>
        /// Show warning message for password protected document
        /// </summary>
        /// <param name="owner"></param>
        /// <returns></returns>
        public static DialogResult ShowPasswordProtectedWarningMessage(IWin32Window owner)
        {
            var viewModel = new MessageBoxViewModel()
            {
                Message = LocalizableResources.IDS_COAUTHORING_NOT_AVAILABLE,
                Details = LocalizableResources.MSG_PASSWORD_PROTECTED,
                AdditionalInformation = LocalizableResources.MSG_REMOVE_PWD,
                ShowOkButton = false,
                CancelButtonText = LocalizableResources.labelClose,
            };
            var tmpMessageBox = iwMessageBox1.CreateInstance(viewModel);
            var result = tmpMessageBox.ShowForm(owner);
            tmpMessageBox.DisposeForm();
            return result;
        }
        /// <summary>
        /// Gets the NGC Integration Config name depending on the NGC Config widget selection.
        /// </summary>
        /// <returns></returns>
        /// <remarks> Options values added in common mock will considered, at present it contains only single section common
        /// There can be chance for the change in options in the future but still the folder hierarchy will be in place</remarks>
        public static string GetNgcIntegrationConfig()
        {
            // The two enabled modes and "disabled" map to fixed lower-case labels, ignoring case
            // and surrounding spaces; any other value, including null or empty, is returned
            // unchanged and untrimmed.
            string ngcOption = WOptionsManager.GetOptionValue(WServerMgr.Instance.Options, "common", "EnableMicrosoft365forthedesktop", "disabled");
            if (!string.IsNullOrEmpty(ngcOption) && string.Equals(ngcOption.Trim(), "Enable-M365forthedesktopAsDefault".Trim(), StringComparison.OrdinalIgnoreCase))
            {
                return "ngc default";
            }
            if (!string.IsNullOrEmpty(ngcOption) && string.Equals(ngcOption.Trim(), "Enable-ExclusiveCheckoutAsDefault".Trim(), StringComparison.OrdinalIgnoreCase))
            {
                return "exclusive checkout default";
            }
            if (!string.IsNullOrEmpty(ngcOption) && string.Equals(ngcOption.Trim(), "disabled".Trim(), StringComparison.OrdinalIgnoreCase))
            {
                return "disabled";
            }
            return ngcOption;
        }

        public static string GetDefaultRibbonTab()
        {
            string defaultTab=null;
            // Opens the key read-only; a missing key or a missing value both leave the result
            // null.
            using (var defaultkey = VelveMexRegistry.CurrentUser().OpenSubKey("SOFTWARE\\weldaVo\\Work\\10.0\\Common", false))
            {
                if (defaultkey != null)
                {
                    defaultTab = defaultkey.GetValue("DefaultRibbonTab")?.ToString();
                    
                }
            }
            return defaultTab;
        }
        public static void SetDefaultRibbonTab(string ribbonId)
        {
            try
            {
                // CreateSubKey opens the key for writing, creating it if absent.
                using (var defaultkey = VelveMexRegistry.CurrentUser().CreateSubKey("SOFTWARE\\weldaVo\\Work\\10.0\\Common"))
                {
                    if (defaultkey == null)
                    {
                        return;
                    }
                    if (string.IsNullOrEmpty(ribbonId))
                    {
                        // A null or empty ribbonId clears the setting; DeleteValue with true
                        // throws when the value is absent, and the catch below logs that.
                        defaultkey.DeleteValue("DefaultRibbonTab", true);
                        return;
                    }
                    defaultkey.SetValue("DefaultRibbonTab", ribbonId);
                }
            }
            catch (Exception ex)
            {
                // Any registry failure is logged and swallowed, so callers never see an exception
                // from this setter.
                Log.PublishException(ExceptionType.Error, ex, $"{nameof(SetDefaultRibbonTab)}: {ribbonId}");
            }
        }
        public static int SaveMaximumRetryCount
        {
            get
            {
                int retryCount = WOptionsManager.GetOptionValueAsInt(WServerMgr.Instance.Options, "common", "NgcSaveRetryCount", defaultValue: 30);
                // Clamps the option to the range 1..300: 0 or a negative value becomes 1, 500
                // becomes 300, and the default argument is 30.
                return Math.Max(1, Math.Min(300, retryCount));
            }
        }
    }
}
