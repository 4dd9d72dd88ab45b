/*
 * Loads the advanced-search field lists for one container type, such as "documents" or "emails",
 * from an XML options file. The constructor that takes a container type runs
 * GetAdvancedSearchCriteria, which tries the local-app-data file, then the same file name under
 * roaming app data, and finally a built-in list per container type. Each criterion name is
 * lowercased and mapped to a profile attribute id by GetCriteria before it is stored.
 * IsLanguageSelection reads the local file again on every access and defaults to true.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using weldaVo.Utilities;
using weldaVo.iwFilePicker.Common;

#endregion

namespace weldaVo.iwFilePicker.DataService
{
    public class CAdvancedSearchCriteria : IAdvancedSearchCriteriaConfig
    {
        private const string forwardSlash = "/";
        /// <summary>
        /// Fixed path to the per-user local options file; the roaming copy checked in
        /// GetAdvancedSearchCriteria uses the same folder and file names.
        /// </summary>
        readonly string sLocalAppDataConfigFilePath =
            Path.Combine(VelveMexEnvironment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "weldaVo\\",
                "Work\\", "Configs\\", "imWorkOptions.xml");
        private readonly string strContainerType;
        /// <summary>
        /// Replaced wholesale when a file is read, so callers holding an earlier list reference
        /// keep the old list.
        /// </summary>
        private List<string> listDefaultSearchCriteria;
        private List<string> listAvailableSearchCriteria;
        /// <summary>
        /// True when the file is missing, unreadable or has no setting; only an explicit N or n
        /// turns it off.
        /// </summary>
        public bool IsLanguageSelection
        {
            get
            {
                var xPathNavigator = GetXPathNavigator(sLocalAppDataConfigFilePath);
                if (xPathNavigator == null)
                    return true;
                return ReadLanguageSelectionOption(xPathNavigator);
            }
        }

        public string GetContainerType()
        {
            return strContainerType;
        }

        public List<string> GetDefaultSearchCriteria()
        {
            return listDefaultSearchCriteria;
        }

        public List<string> GetAvailableSearchCriteria()
        {
            return listAvailableSearchCriteria;
        }
        /// <summary>
        /// Loads the criteria at once; the parameterless constructor leaves both lists empty and
        /// the container type null.
        /// </summary>
        public CAdvancedSearchCriteria(string _strContainerType)
        {
            strContainerType = _strContainerType;
            listDefaultSearchCriteria = new List<string>();
            listAvailableSearchCriteria = new List<string>();
            GetAdvancedSearchCriteria();
        }

        public CAdvancedSearchCriteria()
        {
            listDefaultSearchCriteria = new List<string>();
            listAvailableSearchCriteria = new List<string>();
        }

        /// <summary>
        /// Order of fallback: local file, then roaming file, then hard-coded defaults; each step
        /// runs only if the one before did not produce a non-empty default list.
        /// </summary>
        public void GetAdvancedSearchCriteria()
        {
            var isAdvancedSearchCriteriaAvailable = GetAdvancedSearchCriteriaFromFile(sLocalAppDataConfigFilePath);
            if (!isAdvancedSearchCriteriaAvailable)
            {
                // Failures while building the roaming path or reading that file are swallowed and
                // count as "not available".
                try
                {
                    var sSharedAppDataConfigFilePath = Path.Combine(VelveMexEnvironment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "weldaVo\\",
                        "Work\\", "Configs\\", "imWorkOptions.xml");
                    isAdvancedSearchCriteriaAvailable = GetAdvancedSearchCriteriaFromFile(sSharedAppDataConfigFilePath);
                }
                catch { }

                if (!isAdvancedSearchCriteriaAvailable)
                    SetHardCodedAdvancedSearchCriteria(strContainerType);
            }
        }

        /// <summary>
        /// Only the default list is filled here, and the available list keeps whatever the file
        /// readers left in it. The type is trimmed and lowercased, so " Documents" selects the
        /// "documents" case, while an unknown or empty type adds nothing.
        /// </summary>
        private void SetHardCodedAdvancedSearchCriteria(string containerType)
        {
            if (!string.IsNullOrEmpty(containerType))
            {
                switch (containerType.Trim().ToLower())
                {
                    case "workspaces":
                        listDefaultSearchCriteria.Add(GetCriteria("name"));
                        listDefaultSearchCriteria.Add(GetCriteria("keyword"));
                        break;
                    case "documents":
                        listDefaultSearchCriteria.Add(GetCriteria("title"));
                        listDefaultSearchCriteria.Add(GetCriteria("keyword"));
                        break;
                    case "docsandemails":
                        listDefaultSearchCriteria.Add(GetCriteria("name"));
                        listDefaultSearchCriteria.Add(GetCriteria("document_number"));
                        break;
                    case "emails":
                        listDefaultSearchCriteria.Add(GetCriteria("subject"));
                        listDefaultSearchCriteria.Add(GetCriteria("document_number"));
                        break;
                    case "folders":
                        listDefaultSearchCriteria.Add(GetCriteria("name"));
                        listDefaultSearchCriteria.Add(GetCriteria("description"));
                        break;
                    case "clients":
                        listDefaultSearchCriteria.Add(GetCriteria("custom1"));
                        break;
                }
            }
        }

        /// <summary>
        /// Returns true only when a non-empty default list and a non-null available list exist. If
        /// the file is absent, the lists already held are judged instead, so criteria loaded by an
        /// earlier call still count.
        /// </summary>
        private bool GetAdvancedSearchCriteriaFromFile(string sFile)
        {
            if (File.Exists(sFile))
            {
                try
                {
                    using (Stream fs = File.OpenRead(sFile))
                    {
                        var xPathDoc = new XPathDocument(XmlReader.Create(fs, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }));
                        var xPathNavigator = xPathDoc.CreateNavigator();
                        listDefaultSearchCriteria = ReadAdvancedSearchCriteria(xPathNavigator, "DefaultSearchCriteria");
                        listAvailableSearchCriteria = ReadAdvancedSearchCriteria(xPathNavigator, "AvailableSearchCriteria");
                    }
                }
                catch
                {
                    // A parse failure returns false, but a list assigned before the failure keeps
                    // its new value.
                    return false;
                }
            }
            if (listDefaultSearchCriteria != null && listDefaultSearchCriteria.Count > 0 && listAvailableSearchCriteria != null)
                return true;
            return false;
        }

        private List<string> ReadAdvancedSearchCriteria(XPathNavigator navigator, string strCriteriaType)
        {
            var lstSearchCriteria = new List<string>();
            // Element names are matched case-sensitively; for container "documents" and type
            // "DefaultSearchCriteria" the path is
            // //NativeFilePickerSettings/AdvancedSearchCriteria/documents/DefaultSearchCriteria.
            var strXPathExpression = "//NativeFilePickerSettings/AdvancedSearchCriteria/" + strContainerType + "/" + strCriteriaType;
            var criteriaNode = navigator?.SelectSingleNode(strXPathExpression);
            if (criteriaNode == null)
                return lstSearchCriteria;
            // Turns one-name-per-line content into a comma list: tabs and carriage returns are
            // dropped, newlines become commas, double commas are collapsed once, and edge commas
            // and then spaces are trimmed. For example "\n\tname\n\tkeyword\n" becomes
            // "name,keyword".
            var criteriaNodeList = criteriaNode.InnerXml.Replace("\t", "").Replace("\r", "").Replace('\n', ',').Replace(",,", ",").Trim(new char[] { ',' }).Trim(new char[] { ' ' });
            if (string.IsNullOrEmpty(criteriaNodeList))
                return lstSearchCriteria;
            var arrCriteriaList = criteriaNodeList.Split(new char[] { ',' });
            if (arrCriteriaList.Length == 0)
                return lstSearchCriteria;
            // Each name is mapped to its profile attribute id, and entries that map to an empty
            // string are left out.
            foreach (var sCriteria in arrCriteriaList)
            {
                var selectedItem = GetCriteria(sCriteria);
                if (!string.IsNullOrEmpty(selectedItem))
                {
                    lstSearchCriteria.Add(selectedItem);
                }
            }
            return lstSearchCriteria; ;
        }

        /// <summary>
        /// Lowercases and trims the name. "title" and "subject" both become "imProfileName", and
        /// other names take the id from CntrlCenterPropToProfAttrId, keeping the lowercased name
        /// when that id is empty.
        /// </summary>
        private string GetCriteria(string criteria)
        {
            var strCriteria = criteria.ToLower().Trim();
            if (strCriteria == "title" || strCriteria == "subject")
            {
                strCriteria = "imProfileName";
            }
            else
            {
                var profileAttrId = FilePickerDataServiceBase.CntrlCenterPropToProfAttrId(strCriteria);
                if (!string.IsNullOrEmpty(profileAttrId))
                    strCriteria = profileAttrId;
            }

            return strCriteria;
        }

        private bool ReadLanguageSelectionOption(XPathNavigator xPathNavigator)
        {
            var strXPathExpression = "//NativeFilePickerSettings/EnableSearchLanguageSelection";
            var enableSearchLanguageSelection = xPathNavigator?.SelectSingleNode(strXPathExpression);
            if (enableSearchLanguageSelection == null)
                return true;
            // InnerXml is compared exactly, so values such as " N" or "No" fall to the default and
            // return true.
            switch (enableSearchLanguageSelection.InnerXml)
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

        /// <summary>
        /// Returns null for a missing or unparsable file. The XPathDocument holds the parsed
        /// content, so the navigator stays usable after the stream is closed. DTDs are ignored and
        /// no external resolver is used.
        /// </summary>
        private XPathNavigator GetXPathNavigator(string sFile)
        {
            if (string.IsNullOrEmpty(sFile) || !File.Exists(sFile))
                return null;
            try
            {
                using (Stream fileFd = File.OpenRead(sFile))
                {
                    var xPathDoc = new XPathDocument(XmlReader.Create(fileFd, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }));
                    return xPathDoc.CreateNavigator();
                }
            }
            catch
            {
                return null;
            }
        }
    }
}
