/*
 * Works out three column lists for one file-picker grid (required, default and available), chosen
 * by a container type string such as "Documents" or "Emails". The constructor stores the type,
 * creates empty lists and calls GetGridColumns. GetGridColumns always takes the required list from
 * the hard-coded arrays. It then tries the XML file at
 * WOptionsSettings.NativeFilePicker.ConfigFilePath for the default and available lists, and falls
 * back to the hard-coded arrays when that yields no default columns. Every entry passes through
 * GetColumn, which either trims it or maps it to a profile attribute id, and the getters hand out
 * whatever lists the last load left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.XPath;
using weldaVo.Utilities;
using weldaVo.iwObjects;
using weldaVo.iwFilePicker.Common;
using weldaVo.Common.Properties;

namespace weldaVo.iwFilePicker.DataGrid
{
    /// <summary>
    /// Each instance is fixed to one container type; calling GetGridColumns again reloads the lists
    /// for that same type, possibly with a different conversion setting.
    /// </summary>
    public class CDefaulConfigGridColumns: IDefaulConfigGridColumns
    {
        #region { Variables }
        /// <summary>
        /// Joined into the XPath built by ReadGridColumns; the doubled slash at the start lets the
        /// NativeFilePickerSettings element sit at any depth in the file.
        /// </summary>
        private string forwardSlash = "/";
        /// <summary>
        /// Selects the hard-coded arrays in both switches and is also the element name under
        /// DefaultGridColumns in the XPath, so it has to match a switch label or an element name
        /// exactly, with case counting.
        /// </summary>
        private string _strContainerType;
        /// <summary>
        /// Filled only from the hard-coded required arrays; the configuration file is never read
        /// for required columns.
        /// </summary>
        List<String> listRequiredColumns;
        /// <summary>
        /// Taken from the file's DefaultColumns element, or from the hard-coded arrays when that
        /// element gives nothing; its entry count decides whether the file load counts as a
        /// success.
        /// </summary>
        List<String> listDefaultColumns;
        /// <summary>
        /// Taken from the file's AvailableColumns element when the file load succeeds, otherwise
        /// from the hard-coded arrays.
        /// </summary>
        List<String> listAvailableColumns;
        /// <summary>
        /// Stored at the start of GetGridColumns before any GetColumn call reads it, so all entries
        /// of one load are treated the same way.
        /// </summary>
        private bool _convertToImProfileAttribute;
        #endregion

        #region {Hard coded configuration}

        //Workspace
        private readonly string[] _workspaceXmlHardCodedRequiredColumns =
        {
            "name"
        };

        /// <summary>
        /// The workspace fallback lists. Default and available entries are used only when the file
        /// gives no default columns, while the required array above is used on every load. Every
        /// entry passes through GetColumn, so with conversion on each is looked up as a control
        /// center property name.
        /// </summary>
        private readonly string[] _workspaceXmlHardCodedDefaultColumns =
        {
            "custom1",
            "custom1_description",
            "custom2",
            "custom2_description",
            "owner",
            "owner_description",
            "is_external",
            "database"
        };

        private readonly string[] _workspaceXmlHardCodedAvailableColumns =
        {
            "activity_date",
            "default_security",
            "edit_date",
            "description",
            "create_date",
            "subclass",
            "subclass_description",
            "custom3",
            "custom3_description",
            "custom4",
            "custom4_description",
            "custom5",
            "custom5_description",
            "custom6",
            "custom6_description",
            "custom7",
            "custom7_description",
            "custom8",
            "custom8_description",
            "custom9",
            "custom9_description",
            "custom10",
            "custom10_description",
            "custom11",
            "custom11_description",
            "custom12",
            "custom12_description",
            "custom13",
            "custom14",
            "custom15",
            "custom16",
            "custom17",
            "custom18",
            "custom19",
            "custom20",
            "custom21",
            "custom22",
            "custom23",
            "custom24",
            "custom25",
            "custom26",
            "custom27",
            "custom28",
            "custom29",
            "custom29_description",
            "custom30",
            "custom30_description"
        };

        //Documents
        private readonly string[] _documentsXmlHardCodedRequiredColumns =
        {
            "name"
        };

        /// <summary>
        /// "is_declared" appears both here and in the document available array, so a hard-coded
        /// document load lists it in both.
        /// </summary>
        private readonly string[] _documentsXmlHardCodedDefaultColumns =
        {
            "is_checked_out",
            "version",
            "document_number",
            "size",
            "create_date",
            "edit_date",
            "author",
            "author_description",
            "custom1",
            "custom1_description",
            "custom2",
            "custom2_description",
            "workspace_id",
            "workspace_name",
            "from",
            "to",
            "received_date",
            "is_declared",
            "is_external",
            "database"
        };

        private readonly string[] _documentsXmlHardCodedAvailableColumns =
        {
            "last_user",
            "last_user_description",
            "default_security",
            "comment",
            "edit_profile_date",
            "type",
            "type_description",
            "class",
            "class_description",
            "subclass",
            "subclass_description",
            "related_documents",
            "operator",
            "checkout_location",
            "is_declared",
            "has_attachment",
            "cc",
            "bcc",
            "sent_date",
            "custom3",
            "custom3_description",
            "custom4",
            "custom4_description",
            "custom5",
            "custom5_description",
            "custom6",
            "custom6_description",
            "custom7",
            "custom7_description",
            "custom8",
            "custom8_description",
            "custom9",
            "custom9_description",
            "custom10",
            "custom10_description",
            "custom11",
            "custom11_description",
            "custom12",
            "custom12_description",
            "custom17",
            "custom18",
            "custom19",
            "custom20",
            "custom23",
            "custom24",
            "custom25",
            "custom26",
            "custom27",
            "custom28",
            "custom29",
            "custom29_description",
            "custom30",
            "custom30_description"
        };

        //Emails
        private readonly string[] _emailsXmlHardCodedRequiredColumns =
        {
            "subject",
            "from",
            "to"
        };

        /// <summary>
        /// Emails require subject, from and to instead of name, so an email grid starts with
        /// different fixed columns than the document grid even though the optional sets overlap
        /// widely.
        /// </summary>
        private readonly string[] _emailsXmlHardCodedDefaultColumns =
        {
            "has_attachment",
            "sent_date",
            "received_date",
            "custom1",
            "custom1_description",
            "custom2",
            "custom2_description",
            "workspace_id",
            "workspace_name",
            "is_declared",
            "is_external"
        };

        /// <summary>
        /// Each entry is trimmed by GetColumn before use, so surrounding spaces in an entry do not
        /// reach the column lists.
        /// </summary>
        private readonly string[] _emailsXmlHardCodedAvailableColumns =
        {
            "is_checked_out",
            "version",
            "document_number",
            " size",
            "create_date",
            "edit_date",
            "edit_profile_date",
            "last_user",
            "last_user_description",
            "default_security",
            "author",
            "author_description",
            "comment",
            "type",
            "type_description",
            "class",
            "class_description",
            "subclass",
            "subclass_description",
            "related_documents",
            "operator",
            "operator_description",
            "checkout_location",
            "database",
            "cc",
            "bcc",
            "custom3",
            "custom3_description",
            "custom4",
            "custom4_description",
            "custom5",
            "custom5_description",
            "custom6",
            "custom6_description",
            "custom7",
            "custom7_description",
            "custom8",
            "custom8_description",
            "custom9",
            "custom9_description",
            "custom10",
            "custom10_description",
            "custom11",
            "custom11_description",
            "custom12",
            "custom12_description",
            "custom17",
            "custom18",
            "custom19",
            "custom20",
            "custom23",
            "custom24",
            "custom25",
            "custom26",
            "custom27",
            "custom28",
            "custom29",
            "custom29_description",
            "custom30",
            "custom30_description"
        };

        //Folders
        private readonly string[] _foldersXmlHardCodedRequiredColumns =
        {
            "name"
        };

        /// <summary>
        /// Folder fallback defaults; folders share the single "name" required column with
        /// workspaces and documents.
        /// </summary>
        private readonly string[] _foldersXmlHardCodedDefaultColumns =
        {
            "workspace_id",
            "workspace_name",
            "owner",
            "owner_description",
            "is_external",
            "database"
        };

        private readonly string[] _foldersXmlHardCodedAvailableColumns =
        {
            "activity_date",
            "default_security",
            "author",
            "author_description",
            "description",
            "class",
            "class_description",
            "subclass",
            "subclass_description",
            "edit_date",
            "email",
            "create_date",
            "custom1",
            "custom1_description",
            "custom2",
            "custom2_description",
            "custom3",
            "custom3_description",
            "custom4",
            "custom4_description",
            "custom5",
            "custom5_description",
            "custom6",
            "custom6_description",
            "custom7",
            "custom7_description",
            "custom8",
            "custom8_description",
            "custom9",
            "custom9_description",
            "custom10",
            "custom10_description",
            "custom11",
            "custom11_description",
            "custom12",
            "custom12_description",
            "custom13",
            "custom14",
            "custom15",
            "custom16",
            "custom17",
            "custom18",
            "custom19",
            "custom20",
            "custom21",
            "custom22",
            "custom23",
            "custom24",
            "custom25",
            "custom26",
            "custom27",
            "custom28",
            "custom29",
            "custom29_description",
            "custom30",
            "custom30_description"
        };

        //Custom Tab
        private readonly string[] _customTabXmlHardCodedRequiredColumns =
        {
            "custom1",
            "description"
        };

        /// <summary>
        /// The custom-tab container requires custom1 and description and has one default and one
        /// available column in the fallback.
        /// </summary>
        private readonly string[] _customTabXmlHardCodedDefaultColumns =
        {
            "database"
        };

        private readonly string[] _customTabXmlHardCodedAvailableColumns =
        {
            "activity_date"
        };

        //My Favorites
        private readonly string[] _myFavoritesXmlHardCodedRequiredColumns =
        {
            "name",
            "version",
            "document_number",
            "type",
            "type_description",
            "database"
        };

        /// <summary>
        /// Both favorites arrays are empty, so a hard-coded favorites load offers only its six
        /// required columns and nothing to add.
        /// </summary>
        private readonly string[] _myFavoritesXmlHardCodedDefaultColumns =
        {

        };

        private readonly string[] _myFavoritesXmlHardCodedAvailableColumns =
        {

        };

        //My Matters
        private readonly string[] _myMattersXmlHardCodedRequiredColumns =
        {
            "name"
        };

        /// <summary>
        /// These "my matters" arrays are selected by the container type "MyWorkspaces" in both
        /// switches.
        /// </summary>
        private readonly string[] _myMattersXmlHardCodedDefaultColumns =
        {
            "edit_date",
            "owner",
            "owner_description",
            "database"
        };

        private readonly string[] _myMattersXmlHardCodedAvailableColumns =
        {

        };
        #endregion

        #region {Public APIs}
        /// <summary>
        /// Returns the type given at construction; nothing in this class changes it afterwards.
        /// </summary>
        public string GetContainerType()
        {
            return _strContainerType;
        }

        /// <summary>
        /// Returns the field's list instance, not a copy. Each GetGridColumns call assigns a fresh
        /// required list, so a list fetched before a reload keeps its old contents.
        /// </summary>
        public List<String> GetRequiredColumns()
        {
            return listRequiredColumns;
        }

        /// <summary>
        /// After a file load this is the new list built by ReadGridColumns. On the hard-coded path
        /// the current instance is cleared and refilled in place.
        /// </summary>
        public List<String> GetDefaultColumns()
        {
            return listDefaultColumns;
        }

        public List<String> GetAvailableColumns()
        {
            return listAvailableColumns;
        }
        #endregion
        /// <summary>
        /// The lists are created before GetGridColumns runs, so the fallback and the Count test in
        /// GetGridColumnsFromFile meet non-null, empty lists on the first load. Conversion is off
        /// unless the caller passes true, in which case entries are only trimmed.
        /// </summary>
        public CDefaulConfigGridColumns(string strContainerType, bool _convertHardCodedToImProfileAttribute = false)
        {
            _strContainerType = strContainerType;
            listRequiredColumns = new List<String>();
            listDefaultColumns = new List<String>();
            listAvailableColumns = new List<String>();
            GetGridColumns(_convertHardCodedToImProfileAttribute);
        }

        /// <summary>
        /// The order matters. The flag is stored first because both the required-column builder and
        /// the file reader call GetColumn. Required columns are built before the file is tried, so
        /// when the file supplies the other two lists the required list still comes from the
        /// hard-coded array.
        /// </summary>
        public void GetGridColumns(bool convertToImProfileAttribute = false)
        {
            _convertToImProfileAttribute = convertToImProfileAttribute;
            //get required columns
            listRequiredColumns = GetHardCodedRequiredColumns();

            // Read outside the try, so an exception from this settings lookup leaves the method
            // instead of being logged below.
            var sFile = WOptionsSettings.NativeFilePicker.ConfigFilePath;
            try
            {
                // False means the read threw or the default list ended up empty. In that case all
                // three lists, including the required one just built, are rebuilt from the
                // hard-coded arrays.
                if (!GetGridColumnsFromFile(sFile))
                {
                    SetHardCodedGridColumns(_strContainerType);
                }
            }
            catch (Exception ex)
            {
                // Failures in the fallback, for example inside the conversion in GetColumn, are
                // only logged as warnings. The lists keep whatever was assigned before the
                // exception.
                Log.Warn("Failed to read grid column configuration from '" + sFile + "'");
                Log.Warn(ex.Message);
            }

        }

        /// <summary>
        /// Uses the same seven type names as SetHardCodedGridColumns. A null, empty or unrecognised
        /// type yields an empty list, because columnList stays Array.Empty.
        /// </summary>
        private List<string> GetHardCodedRequiredColumns()
        {
            var listColumns = new List<string>();
            var columnList = Array.Empty<string>();


            if (string.IsNullOrEmpty(_strContainerType))
            {
                return listColumns;
            }
            switch (_strContainerType)
            {
                case "Emails":
                    columnList = _emailsXmlHardCodedRequiredColumns;
                    break;
                case "Workspaces":
                    columnList = _workspaceXmlHardCodedRequiredColumns;
                    break;
                case "Documents":
                    columnList = _documentsXmlHardCodedRequiredColumns;
                    break;
                case "Folders":
                    columnList = _foldersXmlHardCodedRequiredColumns;
                    break;
                case "CustomTabMetadata":
                    columnList = _customTabXmlHardCodedRequiredColumns;
                    break;
                case "MyFavoritesAndCategories":
                    columnList = _myFavoritesXmlHardCodedRequiredColumns;
                    break;
                case "MyWorkspaces":
                    columnList = _myMattersXmlHardCodedRequiredColumns;
                    break;
            }

            // Each name is trimmed or converted according to the flag stored by GetGridColumns.
            listColumns.AddRange(columnList.Select(GetColumn));

            return listColumns;
        }

        /// <summary>
        /// For an empty or unrecognised type nothing is touched, so the lists keep their prior
        /// contents (empty lists on a first load).
        /// </summary>
        private void SetHardCodedGridColumns(string containerType)
        {
            if (string.IsNullOrEmpty(containerType))
            {
                return;
            }
            switch (containerType)
            {
                case "Emails":
                    SetHardCodedGridColumns(_emailsXmlHardCodedRequiredColumns,
                        _emailsXmlHardCodedDefaultColumns, _emailsXmlHardCodedAvailableColumns);
                    break;
                case "Workspaces":
                    SetHardCodedGridColumns(_workspaceXmlHardCodedRequiredColumns,
                        _workspaceXmlHardCodedDefaultColumns, _workspaceXmlHardCodedAvailableColumns);
                    break;
                case "Documents":
                    SetHardCodedGridColumns(_documentsXmlHardCodedRequiredColumns,
                        _documentsXmlHardCodedDefaultColumns, _documentsXmlHardCodedAvailableColumns);
                    break;
                case "Folders":
                    SetHardCodedGridColumns(_foldersXmlHardCodedRequiredColumns,
                        _foldersXmlHardCodedDefaultColumns, _foldersXmlHardCodedAvailableColumns);
                    break;
                case "CustomTabMetadata":
                    SetHardCodedGridColumns(_customTabXmlHardCodedRequiredColumns,
                        _customTabXmlHardCodedDefaultColumns, _customTabXmlHardCodedAvailableColumns);
                    break;
                case "MyFavoritesAndCategories":
                    SetHardCodedGridColumns(_myFavoritesXmlHardCodedRequiredColumns,
                        _myFavoritesXmlHardCodedDefaultColumns, _myFavoritesXmlHardCodedAvailableColumns);
                    break;
                case "MyWorkspaces":
                    SetHardCodedGridColumns(_myMattersXmlHardCodedRequiredColumns, _myMattersXmlHardCodedDefaultColumns,
                        _myMattersXmlHardCodedAvailableColumns);
                    break;
            }
        }

        /// <summary>
        /// Reuses existing list objects and clears all three before refilling them. This replaces
        /// anything read from the file, as well as the required list built earlier. A null array
        /// leaves its list empty.
        /// </summary>
        private void SetHardCodedGridColumns(string[] requiredColumns, string[] defaultColumns, string[] availableColums)
        {
            

            if (listRequiredColumns == null)
            {
                listRequiredColumns = new List<string>();
            }
            if(listDefaultColumns == null)
            {
                listDefaultColumns = new List<string>();
            }
            
            if (listAvailableColumns == null)
            {
                listAvailableColumns = new List<string>();
            }

            listRequiredColumns.Clear();
            listDefaultColumns.Clear();
            listAvailableColumns.Clear();
            if (requiredColumns != null)
                foreach (var s in requiredColumns)
                {
                    listRequiredColumns.Add(GetColumn(s));
                }

            if (defaultColumns != null)
                foreach (var s in defaultColumns)
                {
                    listDefaultColumns.Add(GetColumn(s));
                }

            if(availableColums != null)
                foreach (var s in availableColums)
                {
                    listAvailableColumns.Add(GetColumn(s));
                }
        }

        /// <summary>
        /// Only DefaultColumns and AvailableColumns are read. Any exception while opening or
        /// parsing the file is swallowed and reported as false. When the file does not exist
        /// nothing is read and the result depends on the default list already held, which is empty
        /// and so false on a first load. Example: a Documents element whose DefaultColumns child
        /// lists "name, size" gives two defaults and returns true even if AvailableColumns is
        /// absent, in which case that list is empty.
        /// </summary>
        private bool GetGridColumnsFromFile(string sFile)
        {
            if (File.Exists(sFile))
            {
                try
                {
                    using (Stream stream = System.IO.File.OpenRead(sFile))
                    {
                        XPathDocument docNav = new XPathDocument(stream); ;
                        XPathNavigator docNavigator = docNav.CreateNavigator();

                        listDefaultColumns = ReadGridColumns(docNavigator, "DefaultColumns");

                        listAvailableColumns = ReadGridColumns(docNavigator, "AvailableColumns");
                    }
                }
                catch
                {
                    return false;
                }
            }
            // Success depends only on the default columns; an empty or missing AvailableColumns
            // element still counts as a successful load.
            return listDefaultColumns?.Count > 0;
        }

        /// <summary>
        /// For type "Documents" and strColumnType "DefaultColumns" the path is
        /// "//NativeFilePickerSettings/DefaultGridColumns/Documents/DefaultColumns". Only the first
        /// matching node is used. A missing node or blank content returns an empty list, never
        /// null.
        /// </summary>
        private List<string> ReadGridColumns(XPathNavigator navigator, string strColumnType)
        {
            var listColumns = new List<string>();

            //['NativeFilePickerSettings']['DefaultGridColumns'][_strContainerType]['DefaultColumns']
            var strXpath = this.forwardSlash + this.forwardSlash + "NativeFilePickerSettings" + this.forwardSlash +
                           "DefaultGridColumns" + this.forwardSlash + _strContainerType + this.forwardSlash +
                           strColumnType;

            XPathNavigator node = navigator?.SelectSingleNode(strXpath);
            if (node == null)
            {
                return listColumns;
            }
            //get the content in this node
            string content = node.InnerXml.Replace("\t", "").Replace("\r", "").Replace('\n', ',').Replace(",,", ",").Trim(new[] { ',' }).Trim(new[] { ' ' });

            // The normalisation above strips tabs and carriage returns and turns newlines into
            // commas. So "\n\t\tname,\n\t\tsize\n" becomes ",name,,size,", then ",name,size,", and
            // then "name,size". The ",," replacement makes a single pass, so any empty pieces it
            // leaves are dropped by the IsNullOrEmpty check below.
            if (string.IsNullOrEmpty(content))
            {
                return listColumns;
            }

            // content is separated by comma
            string[] columns = content.Split(',');
            if (columns.Length == 0)
            {
                return listColumns;
            }

            foreach (string column in columns)
            {
                // the colum can have profile attribute id or control center property name
                string col = GetColumn(column);

                // GetColumn yields an empty string for blank pieces and, with conversion on, for
                // names that have no profile attribute id; those entries are skipped here.
                if (string.IsNullOrEmpty(col) == false)
                {
                    listColumns.Add(col);
                }
            }

            return listColumns;
        }

        /// <summary>
        /// The configuration file has both control center properties and profile attributes
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        private string GetColumn(string column )
        {
            // The result is never null: it starts empty and stays empty when conversion finds no
            // id. Without conversion the input is only trimmed, so " size" becomes "size".
            var convertedColumn = "";

            
            if (_convertToImProfileAttribute)
            {
                // it is control center property, trasform to profile attribute Id
                string strId = FilePickerDataServiceBase.CntrlCenterPropToProfAttrId(column.Trim());
                // The lookup receives the trimmed name. A null or empty id from it leaves the
                // result as an empty string.
                if (!string.IsNullOrEmpty(strId))
                {
                    convertedColumn = strId;
                }
            }
            else
            {
                // it is profile attribute id
                convertedColumn = column.Trim();
            }

            return convertedColumn;
        }
    }
}
