/*
 * Supplies the values the file picker reports with analytics events and sends those events through
 * the server's analytics agent. ClientVersion reads the auto-update JSON file and picks a channel
 * with GetSelectedChannel, which prefers the channel named in the registry when that channel
 * exists in the file. It then returns the description of the installed Windows desktop product
 * with the product name removed. SendDataToSegment passes the per-call property overrides to the
 * agent and clears them after every attempt.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using weldaVo.iwFilePicker.Common;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using Microsoft.Win32;

namespace weldaVo.iwFilePicker.DataService
{
    public class FilePickerAnalytics : IFilePickerAnalytics
    {
        /// <summary>
        /// Product IDs that identify the desktop client in the update file; the same text is
        /// removed from its description to leave only the version part.
        /// </summary>
        private const string _windowsProductId32Bit = "weldaVo Work Desktop for Windows x86";
        private const string _windowsProductId64Bit = "weldaVo Work Desktop for Windows x64";
        /// <summary>
        /// Overrides apply to a single SendDataToSegment call and are cleared in its finally block.
        /// </summary>
        public IDictionary<string, object> SegmentCommonPropertiesValuesOverride { get; set; } = new Dictionary<string, object>();

        public FilePickerAnalytics(IWEnumFormType wEnumFormType)
        {
            EnumFormType = wEnumFormType;
        }

        public IWWeldaVoServer ServerInstance { get; set; }

        public string UserSelectedChannel
        {
            get
            {
                // Reads the default registry view first and the 32-bit view second, returning an
                // empty string when neither holds a value.
                var channel = weldaVo.Utilities.RegistryHandler.GetStringValue(Microsoft.Win32.RegistryHive.LocalMachine, @"SOFTWARE\weldaVo\AgentServices\AutoUpdate", "Selected Update Channel", "");
                if (string.IsNullOrEmpty(channel))
                {
                    channel = weldaVo.Utilities.RegistryHandler.GetStringValue(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32, @"SOFTWARE\weldaVo\AgentServices\AutoUpdate", "Selected Update Channel", "");
                }
                return channel;
            }

        }

        /// <summary>
        /// Returns an empty string whenever the file, the channel list, the chosen channel or an
        /// installed matching product is missing. Otherwise it returns the product description with
        /// either product ID removed and the rest trimmed.
        /// </summary>
        public string ClientVersion
        {
            get
            {
                string updatedInfoFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"weldaVo\Work\AutoUpdate", "updateinfo.json");
                if (VelveMexFile.Exists(updatedInfoFilePath) == false)
                    return "";
                var updatedInfo = GetUpdateData(updatedInfoFilePath);
                if (updatedInfo == null || updatedInfo.UpdateChannels == null || updatedInfo.UpdateChannels.Channels.Length == 0)
                    return "";
                // Stays empty if no channel ID equals the chosen one, which ends in the
                // empty-string return below.
                var products = new WIPCUpdatedProductDetail[0];
                var channelSelected = this.GetSelectedChannel(updatedInfo);
                if (string.IsNullOrEmpty(channelSelected))
                    return "";
                foreach (var channel in updatedInfo.UpdateChannels.Channels)
                {
                    if (channel.ID == channelSelected)
                    {
                        products = channel.Products;
                        break;
                    }
                }
                if (products.Length == 0)
                    return "";
                foreach (WIPCUpdatedProductDetail product in products)
                {
                    if (product.Installed)
                    {
                        if (product.ID == _windowsProductId32Bit || product.ID == _windowsProductId64Bit)
                            return product.Description.Replace(_windowsProductId32Bit, "").Replace(_windowsProductId64Bit, "").Trim();
                    }
                }

                return "";
            }
        }

        /// <summary>
        /// The registry choice is used only when it differs from the file's SelectedChannel,
        /// compared without case, and a channel with that ID exists in the file. In every other
        /// case the file's own SelectedChannel is returned. Each use of UserSelectedChannel reads
        /// the registry again.
        /// </summary>
        private string GetSelectedChannel(WIPCUpdateAvailableData updateAvailableData)
        {
            if (!string.IsNullOrEmpty(UserSelectedChannel))
            {
                if (!UserSelectedChannel.Equals(updateAvailableData.UpdateChannels?.SelectedChannel, StringComparison.OrdinalIgnoreCase))
                {
                    if (updateAvailableData.UpdateChannels?.Channels?.FirstOrDefault(ch => ch.ID.Equals(UserSelectedChannel, StringComparison.OrdinalIgnoreCase)) != null)
                        return UserSelectedChannel;
                }
            }
            return updateAvailableData.UpdateChannels.SelectedChannel;
        }

        private WIPCUpdateAvailableData GetUpdateData(string jSonFilePath)
        {
            return WJsonConvert.FromJsonString<WIPCUpdateAvailableData>(VelveMexFile.ReadAllText(jSonFilePath));
        }

        /// <summary>
        /// eventId must not be null, since Trim is called on it. A blank event or a missing
        /// analytics agent returns true without sending anything. A throwing Track returns false,
        /// and the override dictionary is cleared in every case where sending is attempted.
        /// </summary>
        public bool SendDataToSegment(string eventId, IDictionary<string, object> properties = null)
        {
            // Recreated here because the public setter can leave it null.
            if (this.SegmentCommonPropertiesValuesOverride == null)
            {
                this.SegmentCommonPropertiesValuesOverride = new Dictionary<string, object>();
            }
            if (string.IsNullOrEmpty(eventId.Trim()) || ServerInstance?.RestAgency?.AnalyticsAgent == null)
            {
                return true;
            }
            if (properties == null)
                properties = new Dictionary<string, object>();
            try
            {
                ServerInstance.RestAgency.AnalyticsAgent.CommonPropertiesValuesOverride = this.SegmentCommonPropertiesValuesOverride;
                return ServerInstance.RestAgency.AnalyticsAgent.Track(eventId, properties);
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                SegmentCommonPropertiesValuesOverride.Clear();
            }
        }

        public string WindowWidth { get; set; }

        public string WindowHeight { get; set; }

        public string ActiveView
        {
            // Always empty for this class.
            get { return string.Empty; }
        }

        public string Browser
        {
            get { return "NFP"; }
        }

        public string ClientComponent
        {
            get
            {
                // The two open-style form types map to "open", while the plain open form maps to
                // "browse"; form types not listed give an empty string.
                switch (EnumFormType)
                {
                    case IWEnumFormType.FormType_Open:
                        return "browse";
                    case IWEnumFormType.IWEnumFormTypeOpenFV:
                        return "open";
                    case IWEnumFormType.FormType_Save:
                        return "save";
                    case IWEnumFormType.IWEnumFormTypeOpenFileRetriCtx:
                        return "open";
                    case IWEnumFormType.IWEnumFormTypeSaveFileRetriCtx:
                        return "save";
                    default:
                        return string.Empty;
                }
            }
        }

        public string Locale
        {
            get
            {
                return weldaVo.Utilities.Locale.GetUserDefaultUILanguageName();
            }
        }

        public IWEnumFormType EnumFormType { get; set; }
    }
}
