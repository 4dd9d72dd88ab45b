/*
 * Reads native file picker options from the NativeFilePicker settings XML through XPath. Each
 * property re-reads the settings on every access, and nothing is cached. Flags accept only "Y"/"y"
 * as true and "N"/"n" as false; other values and missing nodes fall back to a per-option default.
 * CustomTabMetadatFieldWSProfile combines two of the options to map the metadata field name to a
 * WSProfileAttributeID.
 */
using System;
using System.Xml.XPath;

using weldaVo.IWInterfaces;
using weldaVo.iwObjects;

namespace weldaVo.iwFilePicker.DataService
{
    public class FilePickerConfiguration : IFilePickerConfiguration
    {
        private const string _defaultMetadataField = "custom1";
        private const string EnableCustomTabOptionPath = "//NativeFilePickerSettings/EnableCustomTab";
        private const string CustomTabMetadataOptionPath = "//NativeFilePickerSettings/CustomTabMetadata";
        private const string ShowNewFolderButtonOptionPath = "//NativeFilePickerSettings/ShowNewFolderButton";

        public bool IsCustomTabEnabled => ReadEnableCustomTabOption();

        public string CustomTabMetadataField => ReadCustomTabMetadataOption();

        public bool IsShowNewFolderButtonEnabled => ReadShowNewFolderButtonOption();

        /// <summary>
        /// Returns null when the tab is disabled or the name cannot be mapped. For example, with
        /// the tab enabled and no metadata node, the name is "custom1". It must be a
        /// CustomTabToImProfile member whose integer value is also a defined WSProfileAttributeID,
        /// and that value is then returned boxed.
        /// </summary>
        public object CustomTabMetadatFieldWSProfile
        {
            get
            {
                var profile = CustomTabMetadataField;

                // Enabled property from VPM turned off and/or empty CustomTab Metadata property
                if (!IsCustomTabEnabled || string.IsNullOrEmpty(profile))
                {
                    return null;
                }

                // Invalid value for WS Profile
                if (!Enum.IsDefined(typeof(CustomTabToImProfile), profile) || !Enum.IsDefined(typeof(WSProfileAttributeID), (int)Enum.Parse(typeof(CustomTabToImProfile), profile)))
                {
                    return null;
                }

                return (WSProfileAttributeID)Enum.Parse(typeof(CustomTabToImProfile), profile);
            }
        }

        private static bool ReadEnableCustomTabOption()
        {
            // Get XPathNavigator for the NativeFilePickerSettings node
            XPathNavigator nativeFilePickerSettingsNode = WOptionsSettings.NativeFilePicker.GetXPathNavigator();

            XPathNavigator enableCustomTabOptionNode = nativeFilePickerSettingsNode?.SelectSingleNode(EnableCustomTabOptionPath);

            if (enableCustomTabOptionNode != null)
            {
                // The node text is compared exactly, so values such as "yes" or " Y" give false.
                switch (enableCustomTabOptionNode.InnerXml)
                {
                    case "Y":
                    case "y":
                        return true;
                    case "N":
                    case "n":
                        return false;
                    default:
                        return false;
                }
            }
            else
            {
                return false;
            }
        }

        private static string ReadCustomTabMetadataOption()
        {
            // Get XPathNavigator for the NativeFilePickerSettings node
            XPathNavigator nativeFilePickerSettingsNode = WOptionsSettings.NativeFilePicker.GetXPathNavigator();

            XPathNavigator customTabMetadataOptionNode = nativeFilePickerSettingsNode?.SelectSingleNode(CustomTabMetadataOptionPath);

            // An absent or empty node yields "custom1". Otherwise the raw InnerXml is returned
            // without trimming.
            if (customTabMetadataOptionNode != null && !string.IsNullOrEmpty(customTabMetadataOptionNode.InnerXml))
            {
                return customTabMetadataOptionNode.InnerXml;
            }
            else
            {
                return _defaultMetadataField;
            }
        }

        private static bool ReadShowNewFolderButtonOption()
        {
            XPathNavigator navigator = WOptionsSettings.NativeFilePicker.GetXPathNavigator();
            XPathNavigator showNewFolderButtonOptionNode = navigator?.SelectSingleNode(ShowNewFolderButtonOptionPath);

            if (showNewFolderButtonOptionNode != null)
            {
                // Unlike the custom tab flag, this option defaults to true for a missing node or
                // an unrecognised value.
                switch (showNewFolderButtonOptionNode.InnerXml)
                {
                    case "Y":
                    case "y":
                        return true;
                    case "N":
                    case "n":
                        return false;
                    default:
                        return true;
                }
            }
            else
            {
                return true;
            }
        }
    }
}
