/*
 * Builds column settings for the file picker's data grids, turns them into WPF DataGrid columns,
 * and prepares the texts shown when a search finds nothing. The constructor fills a master
 * dictionary with one record per known attribute id. It gives each record a binding field, header,
 * sort path and template setting, then stores a default column order for each named grid.
 * GetDataGridColumns rebuilds one grid's order and creates a column only when its binding field is
 * a property of the bound item type. Setting SearchItem fills the title, scope and criteria texts
 * for the no-results view.
 */
using weldaVo.iwFilePicker.AdvancedSearch.Controls;
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.DataGrid.Models;
using weldaVo.iwFilePicker.SearchPanel;
using weldaVo.iwFilePicker.TabBar;
using weldaVo.iwFilePicker.ToolBar.ViewModels;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Reflection;
using System.Collections.ObjectModel;

using weldaVo.iwFilePicker.DataGrid.Models;
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.TabBar;
using weldaVo.iwFilePicker.ToolBar.ViewModels;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Media;
using weldaVo.iwFilePicker.SearchPanel;
using System.Windows;

using weldaVo.iwFilePicker.AdvancedSearch.Controls;
using weldaVo.Common.Properties;
using weldaVo.iwFilePicker.DataGrid.ViewModels;
using weldaVo.IWInterfaces;


namespace weldaVo.iwFilePicker.DataGrid.ViewModels
{
    
    /// <summary>
    /// Holds the shared master column records in DataGridsConfiguration. Each grid's configuration
    /// looks columns up there by id, so the master dictionary must be filled before any grid order
    /// is built.
    /// </summary>
    public class FilePickerDataGridViewModel : BindableSource, IFilePickerDataGridViewModel
    {
         /// <summary>
         /// Each member's numeric value is an index into ImProfileIdHeaderText. Only imProfileId is
         /// listed, and it maps to index 0, "ID". All other ids keep the header built from their
         /// name.
         /// </summary>
         private enum ImProfileIdToHeaderTextIndex
        {
            imProfileId,
        }
        /// <summary>
        /// Must stay in the same order as ImProfileSortingPath. For example, imProfileDocNum has
        /// value 5 and sorts on "DOCUMENTNUMBERVALUE", and imProfileTitleName has value 2 and sorts
        /// on "NAME".
        /// </summary>
        private enum ImProfileIdToSortingPathIndex
        {
            imProfileImageKey,
            imProfileCheckedOut,
            imProfileTitleName,
            imProfileHasAttachment,
            imProfileDeclared,
            imProfileDocNum,
            imProfileSize,
        }

        private Visibility _noRecordsVisibility = Visibility.Collapsed;
        /// <summary>
        /// Collapsing the no-records area also collapses both no-result variants, so neither stays
        /// set for a later display. Setting it to Visible leaves the two variants as they are.
        /// </summary>
        public Visibility NoRecordsVisibility { get { return _noRecordsVisibility; } set { SetField(ref _noRecordsVisibility, value); if (this._noRecordsVisibility == Visibility.Collapsed) { NoResultsNonSearchVisibility = Visibility.Collapsed; NoResultsSearchVisibility = Visibility.Collapsed; } } }
        public Visibility SpinnerVisibility { get { return _spinnerVisibility; } set { SetField(ref _spinnerVisibility, value); } }
        public Visibility DataGridRecordsVisibility { get { return _dataGridRecordsVisibility; } set { SetField(ref _dataGridRecordsVisibility, value); } }
        public Visibility NoResultsNonSearchVisibility { get { return _noResultsNonSearchVisibility; } set { SetField(ref _noResultsNonSearchVisibility, value); } }
        public Visibility NoResultsSearchVisibility { get { return _noResultsSearchVisibility; } set { SetField(ref _noResultsSearchVisibility, value); } }

        private Visibility _spinnerVisibility = Visibility.Hidden;
        private Visibility _dataGridRecordsVisibility = Visibility.Collapsed;
        private Visibility _noResultsNonSearchVisibility = Visibility.Collapsed;
        private Visibility _noResultsSearchVisibility = Visibility.Collapsed;

        /// <summary>
        /// Backing field only. Column records get the instance through the property setter, not
        /// through this field.
        /// </summary>
        private IWWeldaVoServer _serverInstance;
        public IWWeldaVoServer ServerInstance
        {
            get { return _serverInstance; }
            // Pushes the server instance to every master column record. The constructor builds
            // those records while this field is still null, so a value assigned after construction
            // reaches them only through this loop.
            set
            {
                _serverInstance = value;
                if (DataGridsConfiguration?.MasterColumnsConfiguration != null)
                {
                    foreach (KeyValuePair<string, IFilePickerDataGridColumnModel> keyValuePair in DataGridsConfiguration.MasterColumnsConfiguration)
                    {
                        keyValuePair.Value.ServerInstance = value;
                    }
                }
            }
        }

        public Hashtable GridsConfiguration { get; set; }

        public IFilePickerDataGridsConfigurationModel DataGridsConfiguration { get; set; }

        public IFilePickerContainer CurrentContainer { get; set; }

        /// <summary>
        /// These three ids name the icon-style columns. They are not resizable, get no header text
        /// or header style, and use image templates.
        /// </summary>
        private const string IMAGEKEYPROPERTYNAME = "imProfileImageKey";
        private const string CHECKEDOUTPROPERTYNAME = "imProfileCheckedOut";
        private const string HASATTACHMENT = "imProfileHasAttachment";
        /// <summary>
        /// Position matters: entry n is the binding field for the id whose value in
        /// ImProfileIdToBindingFieldIndex is n. The trailing comments name that id. Adding an entry
        /// at one end means adding the enum member at the same position.
        /// </summary>
        private readonly string[] ImProfileIdBindingField = new string[] {
                        "IMAGEKEYIMAGESOURCE", //imProfileImageKey
                        "CHECKEDOUTIMAGESOURCE", //imProfileCheckedOut
                        "DOCUMENTNUMBER", //imProfileDocNum
                        "FILESIZE",//imProfileSize
                        "ACTIVITYDATE",//imProfileAccessTime
                        "HASATTACHMENTIMAGESOURCE", //imProfileHasAttachment
                        "EDITDATE",//imProfileEditTime
                        "ISARCHIVED",//imProfileArchived
                        "EDITPROFILEDATE",//imProfileEditProfileTime
                        "ISINUSE",//imProfileInUse
                        "ISDECLARED",//imProfileDeclared
                        "FROM",//imProfileEmailFrom
                        "TO",//imProfileEmailTo
                        "CC",//imProfileEmailCc
                        "BCC",//imProfileEmailBcc
                        "SENTDATE",//imProfileEmailSendTime
                        "RECEIVED"//imProfileEmailReceivedDate
       };
        /// <summary>
        /// Binding field used only when a grid-qualified key, such as "Clients_imProfileCustom1",
        /// matches ImProfileIdToBindingFieldByGridIndex.
        /// </summary>
        private readonly string[] ImProfileIdBindingFieldByGrid = new string[] {
                        "ID"//Clients_imProfileCustom1
            };
        /// <summary>
        /// Index 0 matches ImProfileIdToHeaderTextIndex.imProfileId.
        /// </summary>
        private readonly string[] ImProfileIdHeaderText = new string[] {
                        "ID" //imProfileId
            };
        /// <summary>
        /// Per-grid header overrides, indexed by ImProfileIdToHeaderTextByGridIndex. For example,
        /// "Documents_imProfileName" has value 1 and gets the localized title label.
        /// </summary>
        private readonly string[] ImProfileIdHeaderTextByGrid = new string[] {
                        LocalizableResources.NATIVE_FILE_PICKER_SUBJECT,//Emails_imProfileDescription
                        LocalizableResources.NATIVE_FILE_PICKER_TITLE,//Documents_imProfileName
                        LocalizableResources.NATIVE_FILE_PICKER_ID//CustomTabMetadata_imProfileCustom1
            };
        /// <summary>
        /// Sort paths indexed by ImProfileIdToSortingPathIndex. Ids not listed there sort on their
        /// binding field instead.
        /// </summary>
        private readonly string[] ImProfileSortingPath = new string[] {
                        "TYPE",
                        "ISCHECKEDOUT",
                        "NAME",
                        "HASATTACHMENT",
                        "ISDECLARED",
                        "DOCUMENTNUMBERVALUE",
                        "SIZE"
            };

        /// <summary>
        /// Each array is filled once in the constructor from GetGridDefaultColumns and starts with
        /// imProfileImageKey.
        /// </summary>
        private readonly string[] _workSpacesDefaultColumns;
        private readonly string[] _emailsDefaultColumns;
        private readonly string[] _documentsDefaultColumns;
        private readonly string[] _foldersDefaultColumns;
        private readonly string[] _customTabDefaultColumns;
        private readonly string[] _myFavoritesDefaultColumns;
        private readonly string[] _myWorkspacesDefaultColumns;
        /// <summary>
        /// Ids added to the master dictionary ahead of the WSProfileAttributeID names. A later id
        /// with the same name is skipped, so the record created here is the one kept.
        /// </summary>
        private readonly string[] _nonProfileAttributeId;
        /// <summary>
        /// Replaceable factory. Callers that create the view model through this delegate can be
        /// given another IFilePickerDataGridViewModel by assigning a different function.
        /// </summary>
        public static Func<IFilePickerDataGridViewModel> CreateInstance { get; set; } = () => { return new FilePickerDataGridViewModel(); };
        /// <summary>
        /// The order of steps matters. The default column arrays are read before
        /// SetUpDefaultGridColumnsOrder uses them, and the master dictionary is filled before the
        /// grid configurations are created, since each grid is handed that dictionary.
        /// </summary>
        public FilePickerDataGridViewModel()
        {
            DataGridsConfiguration = new FilePickerDataGridGridsConfigurationModel();
            _nonProfileAttributeId = new string[] {
                IMAGEKEYPROPERTYNAME,
                "imProfileId",
                "imProfileTitleName"
            };
            _workSpacesDefaultColumns = GetGridDefaultColumns("Workspaces");
            _emailsDefaultColumns = GetGridDefaultColumns("Emails");
            _documentsDefaultColumns = GetGridDefaultColumns("Documents");
            _foldersDefaultColumns = GetGridDefaultColumns("Folders");
            _customTabDefaultColumns = GetGridDefaultColumns("CustomTabMetadata");
            _myFavoritesDefaultColumns = GetGridDefaultColumns("MyFavoritesAndCategories");
            _myWorkspacesDefaultColumns = GetGridDefaultColumns("MyWorkspaces");
            SetUpMasterColumnsConfiguration();
            SetUpDefaultGridColumnsOrder();
        }


        /// <summary>
        /// Returns the image-key id, then the required columns, then the default columns for the
        /// named grid. For example, required [a] and defaults [b, c] give [imProfileImageKey, a, b,
        /// c]. Nothing is deduplicated here.
        /// </summary>
        private string[] GetGridDefaultColumns(string gridConfigurationId)
        {
            string[] imProfileIdArr = new string[] { IMAGEKEYPROPERTYNAME };
            CDefaulConfigGridColumns cDefaultGridColumns = new CDefaulConfigGridColumns(gridConfigurationId, true);
            // GetGridColumns is called before the required and default lists are read from the
            // same object.
            cDefaultGridColumns.GetGridColumns(true);
            var requiredColumns = cDefaultGridColumns.GetRequiredColumns();
            var defaultColumns = cDefaultGridColumns.GetDefaultColumns();
            string[] defaultColumnArr = requiredColumns.Concat(defaultColumns).ToArray();
            return imProfileIdArr.Concat(defaultColumnArr).ToArray();
        }

        /// <summary>
        /// Reuses an existing dictionary by clearing it, so running the setup again starts from an
        /// empty set instead of mixing old and new records.
        /// </summary>
        private void SetUpMasterColumnsConfiguration()
        {
            if (DataGridsConfiguration.MasterColumnsConfiguration != null)
            {
                DataGridsConfiguration.MasterColumnsConfiguration.Clear();
            }
            else
            {
                DataGridsConfiguration.MasterColumnsConfiguration = new Dictionary<string, IFilePickerDataGridColumnModel>();
            }

            foreach (string item in _nonProfileAttributeId)
            {
                InsertMasterColumnsConfigurationRecord(new FilePickerDataGridColumnModel { ColumnId = item });
            }

            // Adds one record per WSProfileAttributeID name. Names already added from
            // _nonProfileAttributeId are ignored by InsertMasterColumnsConfigurationRecord.
            foreach (WSProfileAttributeID iMProfileId in Enum.GetValues(typeof(WSProfileAttributeID)))
            {
                InsertMasterColumnsConfigurationRecord(new FilePickerDataGridColumnModel { ColumnId = Enum.GetName(typeof(WSProfileAttributeID), iMProfileId) });
            }
            foreach (IFilePickerDataGridColumnModel columnRecord in DataGridsConfiguration.MasterColumnsConfiguration.Values)
            {
                columnRecord.ServerInstance = ServerInstance;
                // BindingField is set before SortMemberPath because the sort path falls back to
                // the binding field. Reversing these two calls would leave unmapped columns
                // without a sort path.
                SetGridColumnRecordBindingField(columnRecord);
                SetGridColumnRecordCanUserResize(columnRecord);
                SetGridColumnRecordCanUserReOrder(columnRecord);
                SetGridColumnRecordHeaderText(columnRecord);
                SetGridColumnRecordHeaderStyleResourceKey(columnRecord);
                SetGridColumnRecordColumnType(columnRecord);
                SetGridColumnRecordDataGridTemplateColumnResourceKey(columnRecord);
                SetGridColumnRecordSortMemberPath(columnRecord);
            }
        }

        private void SetGridColumnRecordBindingField(IFilePickerDataGridColumnModel gridColumn)
        {
            gridColumn.BindingField = GetColumnBindingField(gridColumn);
        }

        private string GetColumnBindingField(IFilePickerDataGridColumnModel gridColumn)
        {
            // Builds the default binding field from the id: the "imProfile" prefix is removed and
            // the rest is upper-cased. For example, imProfileTitleName becomes "TITLENAME". A
            // mapped id takes its value from ImProfileIdBindingField instead; for example,
            // imProfileDocNum has index 2 and becomes "DOCUMENTNUMBER".
            string bindingField = gridColumn.ColumnId.Replace("imProfile", string.Empty).ToUpper();
            if (GetImProfileIdEnumIndex(gridColumn.ColumnId, typeof(ImProfileIdToBindingFieldIndex), ImProfileIdBindingField) > -1)
            {
                bindingField = ImProfileIdBindingField[GetImProfileIdEnumIndex(gridColumn.ColumnId, typeof(ImProfileIdToBindingFieldIndex), ImProfileIdBindingField)];
            }
            return bindingField;
        }
        /// <summary>
        /// Values are indexes into ImProfileIdBindingField, so member order must match that array
        /// entry for entry.
        /// </summary>
        enum ImProfileIdToBindingFieldIndex
        {
            imProfileImageKey,
            imProfileCheckedOut,
            imProfileDocNum,
            imProfileSize,
            imProfileAccessTime,
            imProfileHasAttachment,
            imProfileEditTime,
            imProfileArchived,
            imProfileEditProfileTime,
            imProfileInUse,
            imProfileDeclared,
            imProfileEmailFrom,
            imProfileEmailTo,
            imProfileEmailCc,
            imProfileEmailBcc,
            imProfileEmailSendTime,
            imProfileEmailReceivedDate,
        }

        /// <summary>
        /// Member names are grid name, underscore and column id. The values index
        /// ImProfileIdBindingFieldByGrid.
        /// </summary>
        enum ImProfileIdToBindingFieldByGridIndex
        {
            Clients_imProfileCustom1,
        }
        /// <summary>
        /// Returns the numeric value of the enum member whose name equals imProfileId, or -1. The
        /// name match is exact and case-sensitive. The result is also -1 when the array is null or
        /// shorter than the value, so any returned index can be used with that array directly.
        /// </summary>
        private int GetImProfileIdEnumIndex(string imProfileId, Type enumType, string[] enumIndexListValidation)
        {
            int index = -1;
            var isValidEnum = Enum.IsDefined(enumType, imProfileId);
            if (isValidEnum)
            {
                index = (int)Enum.Parse(enumType, imProfileId);
                if (enumIndexListValidation == null || index > enumIndexListValidation.Length - 1)
                {
                    index = -1;
                }
            }
            return index;
        }

        private void SetGridColumnRecordCanUserResize(IFilePickerDataGridColumnModel gridColumn)
        {
            // The three icon columns have a fixed width. Every other column keeps whatever
            // CanUserResize value the record model starts with.
            if (gridColumn.ColumnId == IMAGEKEYPROPERTYNAME|| gridColumn.ColumnId == CHECKEDOUTPROPERTYNAME || gridColumn.ColumnId == HASATTACHMENT)
            {
                gridColumn.CanUserResize = false;
            }
        }


        private void SetGridColumnRecordCanUserReOrder(IFilePickerDataGridColumnModel gridColumn)
        {
            // Only the image-key column is pinned in place. The other icon columns can still be
            // moved.
            if (gridColumn.ColumnId == IMAGEKEYPROPERTYNAME)
            {
                gridColumn.CanUserReorder = false;
            }
        }


        private void SetGridColumnRecordHeaderText(IFilePickerDataGridColumnModel gridColumn)
        {
            // Icon columns get no header text, so their headers stay as the record model starts.
            if (gridColumn.ColumnId == IMAGEKEYPROPERTYNAME || gridColumn.ColumnId == CHECKEDOUTPROPERTYNAME || gridColumn.ColumnId == HASATTACHMENT)
            {
                return;
            }
            gridColumn.HeaderText = GetColumnHeaderText(gridColumn);
        }

        private string GetColumnHeaderText(IFilePickerDataGridColumnModel gridColumn)
        {
            // Default header is the id without the prefix, for example "DocNum" for
            // imProfileDocNum. Only imProfileId is replaced, with "ID".
            string headerText = gridColumn.ColumnId.Replace("imProfile", String.Empty);
            if (GetImProfileIdEnumIndex(gridColumn.ColumnId, typeof(ImProfileIdToHeaderTextIndex), ImProfileIdHeaderText) > -1)
            {
                headerText = ImProfileIdHeaderText[GetImProfileIdEnumIndex(gridColumn.ColumnId, typeof(ImProfileIdToHeaderTextIndex), ImProfileIdHeaderText)];
            }
            return headerText;
        }

        private void SetGridColumnRecordHeaderStyleResourceKey(IFilePickerDataGridColumnModel gridColumn)
        {
            if (gridColumn.ColumnId == IMAGEKEYPROPERTYNAME || gridColumn.ColumnId == CHECKEDOUTPROPERTYNAME || gridColumn.ColumnId == HASATTACHMENT)
            {
                return;
            }
            // The shared text header style key. TextDataGridColumn applies it only when the
            // resource can be found.
            gridColumn.HeaderStyleResourceKey = "weldaVoTextDataGridColumnHeaderStyle";
        }

        private void SetGridColumnRecordColumnType(IFilePickerDataGridColumnModel gridColumn)
        {
            // Icon ids and the archived and in-use flags become template columns. Every other id
            // becomes a text column, so no record gets the Image type here.
            switch (gridColumn.ColumnId)
            {
                case IMAGEKEYPROPERTYNAME:
                case CHECKEDOUTPROPERTYNAME:
                case HASATTACHMENT:
                case "imProfileArchived":
                case "imProfileInUse":
                    gridColumn.ColumnType = DataGridColumnType.Template;
                    return;
                default:
                    gridColumn.ColumnType = DataGridColumnType.Text;
                    return;
            }
        }


        private void SetGridColumnRecordDataGridTemplateColumnResourceKey(IFilePickerDataGridColumnModel gridColumn)
        {
            // Template keys are built from the id without "imProfile". For example,
            // imProfileArchived gives "weldaVoArchivedCheckBoxDataGridColumnTemplate".
            string columnName = gridColumn.ColumnId.Replace("imProfile", String.Empty);
            switch (gridColumn.ColumnId)
            {
                case IMAGEKEYPROPERTYNAME:
                case CHECKEDOUTPROPERTYNAME:
                case HASATTACHMENT:
                    gridColumn.DataGridTemplateColumnResourceKey = "weldaVo" + columnName + "ImageDataGridColumnTemplate";
                    return;
                case "imProfileArchived":
                case "imProfileInUse":
                    gridColumn.DataGridTemplateColumnResourceKey = "weldaVo" + columnName + "CheckBoxDataGridColumnTemplate";
                    return;
                // Text columns get no template key and keep their existing value.
                default:
                    return;
            }
        }

        private void SetGridColumnRecordSortMemberPath(IFilePickerDataGridColumnModel gridColumn)
        {
            gridColumn.SortMemberPath = GetColumnSortMemeberPath(gridColumn);
        }

        private string GetColumnSortMemeberPath(IFilePickerDataGridColumnModel gridColumn)
        {
            // Starts from the binding field, so this must run after
            // SetGridColumnRecordBindingField. For example, imProfileSize is replaced with "SIZE",
            // while an unlisted id keeps its binding field as its sort path.
            string sortMemberPath = gridColumn.BindingField;
            if (GetImProfileIdEnumIndex(gridColumn.ColumnId, typeof(ImProfileIdToSortingPathIndex), ImProfileSortingPath) > -1)
            {
                sortMemberPath = ImProfileSortingPath[GetImProfileIdEnumIndex(gridColumn.ColumnId, typeof(ImProfileIdToSortingPathIndex), ImProfileSortingPath)];
            }
            return sortMemberPath;
        }

        private void InsertMasterColumnsConfigurationRecord(params IFilePickerDataGridColumnModel[] records)
        {
            foreach (IFilePickerDataGridColumnModel record in records)
            {
                // Null records and ids already in the dictionary are skipped silently, so the
                // first record inserted for an id wins.
                if (DataGridsConfiguration.MasterColumnsConfiguration != null && record != null && !DataGridsConfiguration.MasterColumnsConfiguration.ContainsKey(record.ColumnId))
                {
                    DataGridsConfiguration.MasterColumnsConfiguration.Add(record.ColumnId, record);
                }
            }
        }

        /// <summary>
        /// Registers one configuration per grid name. These names are the keys later passed as
        /// gridConfigurationId.
        /// </summary>
        private void SetUpDefaultGridColumnsOrder()
        {
            SetUpAddDefaultDataGridColumnsOrder("Workspaces", _workSpacesDefaultColumns);
            SetUpAddDefaultDataGridColumnsOrder("Emails", _emailsDefaultColumns);
            SetUpAddDefaultDataGridColumnsOrder("Documents", _documentsDefaultColumns);
            SetUpAddDefaultDataGridColumnsOrder("Folders", _foldersDefaultColumns);
            SetUpAddDefaultDataGridColumnsOrder("CustomTabMetadata", _customTabDefaultColumns);
            SetUpAddDefaultDataGridColumnsOrder("MyFavoritesAndCategories", _myFavoritesDefaultColumns);
            SetUpAddDefaultDataGridColumnsOrder("MyWorkspaces", _myWorkspacesDefaultColumns);
        }

        private void SetUpAddDefaultDataGridColumnsOrder(string dataGridName, string[] dataGridDefaultColumns)
        {
            // Each grid configuration gets the shared master dictionary. The default order is a
            // list of ids and is kept separate from ColumnsOrder, which SetGridColumnsOrder
            // rebuilds.
            FilePickerDataGridConfigurationModel dataGridConfiguration = new FilePickerDataGridConfigurationModel(dataGridName, DataGridsConfiguration.MasterColumnsConfiguration);
            foreach (string defaultColumn in dataGridDefaultColumns)
            {
                dataGridConfiguration.AddDefaultColumnsOrderRecord(defaultColumn);
            }
            // Adds the finished grid configuration to DataGridsConfiguration.
            DataGridsConfiguration.AddDataGridsRecord(dataGridConfiguration);
        }

        public bool ContainsMasterGridColumnsConfiguration()
        {
            // True only when the master dictionary exists and holds at least one record.
            return DataGridsConfiguration?.MasterColumnsConfiguration != null && DataGridsConfiguration.MasterColumnsConfiguration.Count > 0;
        }
        public bool ContainsGridConfiguration(string gridConfigurationId)
        {
            bool value = false;
            if (DataGridsConfiguration?.DataGrids != null)
            {
                // Lookup is by exact key. An unknown or differently cased grid name returns false.
                value = DataGridsConfiguration.DataGrids.ContainsKey(gridConfigurationId);
            }
            return value;
        }
        public bool ContainsGridDefaultColumnsOrder(string gridConfigurationId)
        {
            // The short-circuit order matters: the grid is confirmed present before it is indexed,
            // and DefaultColumnsOrder is checked for null before Count is read.
            return ContainsGridConfiguration(gridConfigurationId) && DataGridsConfiguration.DataGrids[gridConfigurationId].DefaultColumnsOrder != null && DataGridsConfiguration.DataGrids[gridConfigurationId].DefaultColumnsOrder.Count > 0;
        }

        /// <summary>
        /// Rebuilds the grid's ColumnsOrder from scratch each time. Sources are tried in order:
        /// saved registry view, then WorkOptions defaults, then the defaults stored at
        /// construction. An unknown grid id leaves everything untouched.
        /// </summary>
        public void SetGridColumnsOrder(string gridConfigurationId)
        {
            if (!ContainsGridConfiguration(gridConfigurationId))
            {
                return;
            }

            if (DataGridsConfiguration.DataGrids[gridConfigurationId].ColumnsOrder == null)
            {
                DataGridsConfiguration.DataGrids[gridConfigurationId].ColumnsOrder = new Dictionary<string, IFilePickerDataGridColumnModel>();
            }
            // The order is cleared so repeated calls do not append columns twice.
            DataGridsConfiguration.DataGrids[gridConfigurationId].ColumnsOrder.Clear();

            List<string> dataGridColumns = GetRegistryGridColumns(gridConfigurationId);
            if (dataGridColumns == null || dataGridColumns.Count == 0)
            {
                dataGridColumns = GetWorkOptionsDefaultGridColumns(gridConfigurationId);
            }
            if (dataGridColumns == null || dataGridColumns.Count == 0)
            {
                // In this case the stored defaults are added here, and the loop below has no ids
                // to process.
                UseHardCodedDefaultDataGridColumns(gridConfigurationId);
            }
            // Ids that are not in the master configuration are dropped. For example, a saved
            // registry id that no longer matches a known attribute does not produce a column.
            foreach (string gridColumn in dataGridColumns.Where(item => { return DataGridsConfiguration.DataGrids[gridConfigurationId].ColumnInMasterConfiguration(item); }))
            {
                // Each record gets its per-grid overrides before it is stored, so two grids can
                // show the same id with different headers or bindings.
                DataGridsConfiguration.DataGrids[gridConfigurationId].AddColumnsOrderRecord(FinalizeDataGridColumn(gridConfigurationId, DataGridsConfiguration.DataGrids[gridConfigurationId].GetColumnConfigurationRecord(gridColumn)));
            }
        }

        private void UseHardCodedDefaultDataGridColumns(string gridConfigurationId)
        {
            // A grid with no stored default order is left with an empty ColumnsOrder.
            if (DataGridsConfiguration.DataGrids[gridConfigurationId].DefaultColumnsOrder == null)
            {
                return;
            }
            // Turns each stored default id into its column configuration record and drops ids that
            // have no record, keeping the stored order.
            foreach (IFilePickerDataGridColumnModel filePickerDataGrid in DataGridsConfiguration.DataGrids[gridConfigurationId].DefaultColumnsOrder.Select((item) => { return new { item, columnConfiguration = DataGridsConfiguration.DataGrids[gridConfigurationId].GetColumnConfigurationRecord(item.Value) }; })
                 .Where((a) => { return a.columnConfiguration != null; })
                 .Select((a) => { return a.columnConfiguration; }))
            {
                DataGridsConfiguration.DataGrids[gridConfigurationId].AddColumnsOrderRecord(FinalizeDataGridColumn(gridConfigurationId, filePickerDataGrid));
            }
        }

       


        /// <summary>
        /// Per-grid overrides are applied to the record passed in, which callers take from
        /// GetColumnConfigurationRecord as a copy of the shared master record.
        /// </summary>
        private IFilePickerDataGridColumnModel FinalizeDataGridColumn(string gridConfigurationId, IFilePickerDataGridColumnModel dataGridColumn)
        {
            // Header override runs before binding override. The two are independent, since each
            // checks its own grid-qualified key.
            OverrideDataGridColumnHeaderText(gridConfigurationId, dataGridColumn);
            OverrideDataGridColumnBindingField(gridConfigurationId, dataGridColumn);
            return dataGridColumn;
        }

        private void OverrideDataGridColumnHeaderText(string gridConfigurationId, IFilePickerDataGridColumnModel dataGridColumn)
        {
            // The key is grid name, underscore and id. For example, grid "Emails" with
            // imProfileDescription gives "Emails_imProfileDescription", value 0, so the header
            // becomes the localized subject label.
            if (GetImProfileIdEnumIndex(gridConfigurationId + "_" + dataGridColumn.ColumnId, typeof(ImProfileIdToHeaderTextByGridIndex), ImProfileIdHeaderTextByGrid) > -1)
            {
                // Marks the header as overridden in addition to replacing its text.
                dataGridColumn.OverrideHeaderText = true;
                dataGridColumn.HeaderText = ImProfileIdHeaderTextByGrid[GetImProfileIdEnumIndex(gridConfigurationId + "_" + dataGridColumn.ColumnId, typeof(ImProfileIdToHeaderTextByGridIndex), ImProfileIdHeaderTextByGrid)];
            }
        }

        enum ImProfileIdToHeaderTextByGridIndex
        {
            Emails_imProfileDescription,
            Documents_imProfileName,
            CustomTabMetadata_imProfileCustom1
        }

        private void OverrideDataGridColumnBindingField(string gridConfigurationId, IFilePickerDataGridColumnModel dataGridColumn)
        {
            // Only "Clients_imProfileCustom1" matches. It rebinds that column to "ID" in the
            // Clients grid.
            if (GetImProfileIdEnumIndex(gridConfigurationId + "_" + dataGridColumn.ColumnId, typeof(ImProfileIdToBindingFieldByGridIndex), ImProfileIdBindingFieldByGrid) > -1)
            {
                dataGridColumn.BindingField = ImProfileIdBindingFieldByGrid[GetImProfileIdEnumIndex(gridConfigurationId + "_" + dataGridColumn.ColumnId, typeof(ImProfileIdToBindingFieldByGridIndex), ImProfileIdBindingFieldByGrid)];
            }
        }

        private List<string> GetWorkOptionsDefaultGridColumns(string gridConfigurationId)
        {
            List<string> dataGridColumns = new List<string>();
            List<string> tempColumns = new List<string>();

            // get the default columns from WorkOptions
            CDefaulConfigGridColumns cDefaultGridColumns = new CDefaulConfigGridColumns(gridConfigurationId, true);
            cDefaultGridColumns.GetGridColumns(true);
            List<string> requiredColumns = cDefaultGridColumns.GetRequiredColumns();
            // With no required columns, an empty list is returned even if default columns exist.
            // SetGridColumnsOrder then falls back to the stored defaults.
            if (requiredColumns == null || requiredColumns.Count <= 0)
            {
                return dataGridColumns;
            }
            tempColumns.AddRange(requiredColumns);
            List<string> defaultColumns = cDefaultGridColumns.GetDefaultColumns();
            if (defaultColumns != null && defaultColumns.Count > 0)
            {
                tempColumns.AddRange(defaultColumns);
            }
            dataGridColumns.AddRange(tempColumns);
            // The image-key column is always placed first. For example, required [a] and defaults
            // [b] give [imProfileImageKey, a, b].
            dataGridColumns.Insert(0, "imProfileImageKey");
            return dataGridColumns;
        }

        private List<string> GetRegistryGridColumns(string gridConfigurationId)
        {
            // Grids with no matching WS type have no saved view, so an empty list sends the caller
            // to the next fallback.
            if (FilePickerDataServiceBase.DataGridToWSType(gridConfigurationId) == WSTypes.WST_UNKNOWN)
                return new List<string>();
            // get the columns data from registry
            List<string> registryColumns = FilePickerDataServiceBase.ReadViewByTypeStr(FilePickerDataServiceBase.DataGridToWSType(gridConfigurationId));
            // The image key is added only to a non-empty list, so an empty result still triggers
            // the fallback in SetGridColumnsOrder.
            if (registryColumns.Count > 0)
            {
                registryColumns.Insert(0, "imProfileImageKey");
            }
            return registryColumns;
        }

        /// <summary>
        /// dataGridData must not be null, since its runtime type is inspected. Returns a new
        /// collection on every call, which is empty when the item type cannot be found or the grid
        /// is unknown.
        /// </summary>
        public ObservableCollection<DataGridColumn> GetDataGridColumns(string gridConfigurationId, IEnumerable dataGridData, FrameworkElement elementResource)
        {
            PropertyInfo[] DataGridDataPropertyInfos = null;
            ObservableCollection<DataGridColumn> dataGridColumns = new ObservableCollection<DataGridColumn>();

            // The order is rebuilt first, so saved registry changes are picked up each time the
            // columns are generated.
            SetGridColumnsOrder(gridConfigurationId);

            // The item type comes from the array element type, or from the first type argument of
            // a closed generic collection such as List<T>. Other collections, such as ArrayList,
            // give no properties and so no columns.
            if (dataGridData.GetType().IsArray)
            {
                DataGridDataPropertyInfos = IEnumerableElementProperties(dataGridData.GetType().GetElementType());
            }
            else if (dataGridData.GetType().IsGenericType && !dataGridData.GetType().IsGenericTypeDefinition)
            {

                DataGridDataPropertyInfos = IEnumerableElementProperties(dataGridData.GetType().GetGenericArguments()[0]);
            }

            if (DataGridDataPropertyInfos != null && ContainsGridConfiguration(gridConfigurationId) && DataGridsConfiguration.DataGrids[gridConfigurationId].ColumnsOrder != null)
            {
                foreach (var columnsOrderRecord in DataGridsConfiguration.DataGrids[gridConfigurationId].ColumnsOrder)
                {
                    // A configured column is only created when the item type has a property with
                    // exactly its binding field name. This is how each grid gets only the columns
                    // its data can fill.
                    if (ContainsProperty(DataGridDataPropertyInfos, columnsOrderRecord.Value.BindingField))
                    {
                        var columnRecord = CreateDataGridColumn(gridConfigurationId, columnsOrderRecord.Value, DataGridDataPropertyInfos, elementResource);
                        // Columns of type Image come back as null and are left out.
                        if (columnRecord != null)
                        {
                            dataGridColumns.Add(columnRecord);
                        }
                    }
                }
            }
            return dataGridColumns;
        }

        /// <summary>
        /// Returns the public instance properties of T, or null when T is null.
        /// </summary>
        public PropertyInfo[] IEnumerableElementProperties(Type T)
        {
            PropertyInfo[] propertyInfos = null;
            if (T != null)
            {
                propertyInfos = T.GetProperties();
            }
            return propertyInfos;
        }

        public bool ContainsProperty(PropertyInfo[] propertyInfos, string propertyName)
        {
            bool value = false;
            if (propertyInfos != null && !String.IsNullOrEmpty(propertyName))
            {
                foreach (PropertyInfo propertyInfo in propertyInfos)
                {
                    // Names are compared after trimming both sides, and the match is
                    // case-sensitive.
                    if (propertyInfo.Name.Trim() == propertyName.Trim())
                    {
                        value = true;
                        break;
                    }
                }
            }
            return value;
        }
        /// <summary>
        /// Same trimmed, case-sensitive match as ContainsProperty, but returns the matching
        /// property, or null when none matches.
        /// </summary>
        public PropertyInfo GetPropertyInfo(PropertyInfo[] propertyInfos, string propertyName)
        {
            PropertyInfo value = null;
            if (propertyInfos != null)
            {
                foreach (PropertyInfo propertyInfo in propertyInfos)
                {
                    if (propertyInfo.Name.Trim() == propertyName.Trim())
                    {
                        value = propertyInfo;
                        break;
                    }
                }
            }
            return value;
        }

        public DataGridColumn CreateDataGridColumn(string gridConfigurationId, IFilePickerDataGridColumnModel dataGridColumnConfiguration, PropertyInfo[] propertyInfos, FrameworkElement elementResource)
        {
            DataGridColumn dataGridColumn = null;
            // This check repeats the one in GetDataGridColumns so direct callers get null instead
            // of a column bound to a missing property.
            if (dataGridColumnConfiguration == null || propertyInfos == null || !ContainsProperty(propertyInfos, dataGridColumnConfiguration.BindingField))
            {
                return dataGridColumn;
            }
            switch (dataGridColumnConfiguration.ColumnType)
            {
                case DataGridColumnType.Text:
                    dataGridColumn = TextDataGridColumn(dataGridColumnConfiguration, propertyInfos, elementResource);
                    break;
                case DataGridColumnType.Image:
                    dataGridColumn = null;
                    break;
                case DataGridColumnType.Template:
                    dataGridColumn = TemplateDataGridColumn(dataGridColumnConfiguration, elementResource);
                    break;
            }
            // Runs after the column is built, so a saved width replaces the width set from the
            // configuration.
            SetDataGridColumnWidth(gridConfigurationId, dataGridColumn);
                return dataGridColumn;
            }

            private void SetDataGridColumnWidth(string gridConfigurationId, DataGridColumn dataGridColumn)
            {
                WSTypes WSType = FilePickerDataServiceBase.DataGridToWSType(gridConfigurationId);
                IweldaVoDataGridColumnBase iweldaVoDataGridColumnBase = dataGridColumn as IweldaVoDataGridColumnBase;
                // Returns without change for a null column, such as one of type Image, for columns
                // that do not implement IweldaVoDataGridColumnBase, and for grids with no WS type.
                if (iweldaVoDataGridColumnBase == null || String.IsNullOrEmpty(gridConfigurationId) || WSType == WSTypes.WST_UNKNOWN)
                {
                    return;
                }
                // Width is looked up by WS type and column name. A negative value means nothing is
                // saved, while any value from zero upward is applied as a fixed pixel width.
                double width = FilePickerDataServiceBase.ReadViewColumnWidthByTypeColumnId(WSType, iweldaVoDataGridColumnBase.Name);
                if (width < 0)
                {
                    return;
                }
                dataGridColumn.Width = new DataGridLength(width);
            }

            private DataGridColumn TextDataGridColumn(IFilePickerDataGridColumnModel dataGridColumnConfiguration, PropertyInfo[] propertyInfos, FrameworkElement elementResource)
            {
                WeldaVoDataGridTextColumn textDataGridColumn = new WeldaVoDataGridTextColumn
                {
                    Name = dataGridColumnConfiguration.ColumnId
                };
                // The element and cell styles are applied together only when both keys resolve. If
                // either is missing, neither is set.
                if (IsStyleInResource("weldaVoDataGridTextColumnCellText", elementResource) && IsStyleInResource("weldaVoDataGridCellStyle", elementResource))
                {
                    textDataGridColumn.ElementStyle = GetStyleInResource("weldaVoDataGridTextColumnCellText", elementResource);
                    textDataGridColumn.CellStyle = GetStyleInResource("weldaVoDataGridCellStyle", elementResource);
                }

                // A property without a setter is bound OneWay, because WPF cannot write back to a
                // read-only source property in TwoWay mode. GetPropertyInfo cannot return null
                // here, since CreateDataGridColumn has already matched the same name.
                if (dataGridColumnConfiguration.BindingField.Trim() != "" && GetPropertyInfo(propertyInfos, dataGridColumnConfiguration.BindingField).CanWrite == false)
                {
                    textDataGridColumn.Binding = new Binding(dataGridColumnConfiguration.BindingField)
                    {
                        Mode = BindingMode.OneWay
                    };
                }
                else if (dataGridColumnConfiguration.BindingField.Trim() != "")
                {
                    textDataGridColumn.Binding = new Binding(dataGridColumnConfiguration.BindingField)
                    {
                        Mode = dataGridColumnConfiguration.BindingFieldMode
                    };
                }

                textDataGridColumn.CanUserReorder = dataGridColumnConfiguration.CanUserReorder;
                textDataGridColumn.CanUserResize = dataGridColumnConfiguration.CanUserResize;
                // Sorting falls back to the binding field and switches to the configured sort path
                // only when sorting is enabled and the path is not blank.
                textDataGridColumn.SortMemberPath = dataGridColumnConfiguration.BindingField;
                if (dataGridColumnConfiguration.CanUserSort && dataGridColumnConfiguration.SortMemberPath != null && dataGridColumnConfiguration.SortMemberPath.Trim() != "")
                {
                    textDataGridColumn.SortMemberPath = dataGridColumnConfiguration.SortMemberPath;
                }
                textDataGridColumn.CanUserSort = dataGridColumnConfiguration.CanUserSort;

                if (dataGridColumnConfiguration.FontFamily.Trim() != "")
                {
                    textDataGridColumn.FontFamily = new FontFamily(dataGridColumnConfiguration.FontFamily);
                }
                // A size of zero or less in the configuration keeps the 12-point default.
                textDataGridColumn.FontSize = 12;
                if (dataGridColumnConfiguration.FontSize > 0)
                {
                    textDataGridColumn.FontSize = dataGridColumnConfiguration.FontSize;
                }
                textDataGridColumn.FontWeight = dataGridColumnConfiguration.ColumnFontWeight;
                textDataGridColumn.Header = dataGridColumnConfiguration.HeaderText;
                // The header style is taken from the element's resources and silently skipped when
                // the key cannot be found.
                if (dataGridColumnConfiguration.HeaderStyleResourceKey != "" && IsStyleInResource(dataGridColumnConfiguration.HeaderStyleResourceKey, elementResource))
                {
                    textDataGridColumn.HeaderStyle = GetStyleInResource(dataGridColumnConfiguration.HeaderStyleResourceKey, elementResource);
                }
                textDataGridColumn.IsReadOnly = dataGridColumnConfiguration.IsReadOnly;
                if (dataGridColumnConfiguration.MaxWidth > 0)
                {
                    textDataGridColumn.MaxWidth = dataGridColumnConfiguration.MaxWidth;
                }
                if (dataGridColumnConfiguration.MinWidth > 0)
                {
                    textDataGridColumn.MinWidth = dataGridColumnConfiguration.MinWidth;
                }
                textDataGridColumn.Visibility = dataGridColumnConfiguration.ColumnVisibility;
                // A width of zero or less leaves the DataGrid's default width in place.
                if (dataGridColumnConfiguration.Width > 0)
                {
                    textDataGridColumn.Width = dataGridColumnConfiguration.Width;
                }
                return textDataGridColumn;
            }

            private DataGridColumn TemplateDataGridColumn(IFilePickerDataGridColumnModel dataGridColumnConfiguration, FrameworkElement elementResource)
            {
                WeldaVoDataGridTemplateColumn templateDataGridColumn;
                // The resource under this key must be a DataGridTemplateColumn, or the cast
                // throws. The key check accepts any resource type, not only styles.
                if (dataGridColumnConfiguration.DataGridTemplateColumnResourceKey != null && dataGridColumnConfiguration.DataGridTemplateColumnResourceKey.Trim() != "" && IsStyleInResource(dataGridColumnConfiguration.DataGridTemplateColumnResourceKey, elementResource))
                {
                    // The resource column is passed to the WeldaVoDataGridTemplateColumn
                    // constructor, and the sort settings are applied to that new column.
                    templateDataGridColumn = new WeldaVoDataGridTemplateColumn((DataGridTemplateColumn)elementResource.TryFindResource(dataGridColumnConfiguration.DataGridTemplateColumnResourceKey));
                    if (dataGridColumnConfiguration.CanUserSort && dataGridColumnConfiguration.SortMemberPath != null && dataGridColumnConfiguration.SortMemberPath.Trim() != "")
                    {
                        templateDataGridColumn.SortMemberPath = dataGridColumnConfiguration.SortMemberPath;
                    }
                    templateDataGridColumn.CanUserSort = dataGridColumnConfiguration.CanUserSort;
                }
                else
                {
                    // When the template is missing, a blank template column is used. It still gets
                    // its name, header and size settings but no sort settings.
                    templateDataGridColumn = new WeldaVoDataGridTemplateColumn();
                }
                // Name carries the column id. SetDataGridColumnWidth and the two Generate methods
                // read it back to map the column to its attribute.
                templateDataGridColumn.Name = dataGridColumnConfiguration.ColumnId;
                templateDataGridColumn.Header = dataGridColumnConfiguration.HeaderText;
                templateDataGridColumn.CanUserReorder = dataGridColumnConfiguration.CanUserReorder;
                templateDataGridColumn.CanUserResize = dataGridColumnConfiguration.CanUserResize;
                templateDataGridColumn.IsReadOnly = dataGridColumnConfiguration.IsReadOnly;
                if (dataGridColumnConfiguration.MaxWidth > 0)
                {
                    templateDataGridColumn.MaxWidth = dataGridColumnConfiguration.MaxWidth;
                }
                if (dataGridColumnConfiguration.MinWidth > 0)
                {
                    templateDataGridColumn.MinWidth = dataGridColumnConfiguration.MinWidth;
                }
                templateDataGridColumn.Visibility = dataGridColumnConfiguration.ColumnVisibility;
                if (dataGridColumnConfiguration.Width > 0)
                {
                    templateDataGridColumn.Width = dataGridColumnConfiguration.Width;
                }
                return templateDataGridColumn;
            }


        public Style GetStyleInResource(string styleKey, FrameworkElement elementResource)
        {
            Style style = null;
            if (IsStyleInResource(styleKey, elementResource))
            {
                // FindResource is reached only after TryFindResource found the key. The result
                // must be a Style, or the cast throws. A null element or a missing key returns
                // null.
                style = (Style)elementResource.FindResource(styleKey);
            }
            return style;
        }

        public bool IsStyleInResource(string styleKey, FrameworkElement elementResource)
        {
            // True when the key resolves to any resource from this element upward. A null element
            // gives false.
            return elementResource?.TryFindResource(styleKey) != null;
        }

        /// <summary>
        /// Every column must implement IweldaVoDataGridColumnBase, or the cast throws. The
        /// image-key column and names that are not WSProfileAttributeID members are left out.
        /// </summary>
        public IWGridViewField[] GenerateWsTypesColumns(string gridConfigurationId, List<DataGridColumn> dataGridColumns)
        {
            // The sequence runs lazily, so the cast to IweldaVoDataGridColumnBase happens only
            // when ToArray runs.
            var columnIdNameList = dataGridColumns
                .Cast<IweldaVoDataGridColumnBase>()
                .Select(item => item.Name);

            var wsColumns = columnIdNameList.Where((columnName) => { return columnName != IMAGEKEYPROPERTYNAME && Enum.IsDefined(typeof(WSProfileAttributeID), columnName); })
                .Select((columnName) =>
                {
                    // Builds one field from each column name that is a WSProfileAttributeID
                    // member, passing both the parsed member and the name. Columns keep their
                    // incoming order.
                    return new CWGridViewField((WSProfileAttributeID)Enum.Parse(typeof(WSProfileAttributeID), columnName), columnName);
                })
                .Cast<IWGridViewField>();

            return wsColumns.ToArray();
        }

        public string[] GenerateWsTypesWidthColumns(string gridConfigurationId, List<DataGridColumn> dataGridColumns)
        {
            List<string> widthColumns = new List<string>();
            if (dataGridColumns == null)
            {
                return widthColumns.ToArray();
            }
            foreach (DataGridColumn dataGridColumn in dataGridColumns)
            {
                // Every column must implement IweldaVoDataGridColumnBase, or this cast throws.
                IweldaVoDataGridColumnBase iweldaVoDataGridColumnBase = (IweldaVoDataGridColumnBase)dataGridColumn;
                // Fixed-width columns, such as the icon columns, and names that are not attribute
                // ids are not saved.
                if (!dataGridColumn.CanUserResize || !Enum.IsDefined(typeof(WSProfileAttributeID), iweldaVoDataGridColumnBase.Name))
                {
                    continue;
                }
                WSProfileAttributeID columnId = (WSProfileAttributeID)Enum.Parse(typeof(WSProfileAttributeID), iweldaVoDataGridColumnBase.Name);
                // Each entry is the attribute's numeric value and its rounded rendered width. For
                // example, value 7 and width 120.6 give "[7,121]". Math.Round rounds halves to
                // even, so 120.5 gives 120.
                widthColumns.Add(String.Format("[{0},{1}]", (int)columnId, Math.Round(dataGridColumn.ActualWidth)));
            }
            return widthColumns.ToArray();
        }

        private List<string> GetAdvancedSearchCriterias(SearchItem searchItem)
        {
            List<string> searchCriterias = new List<string>();

            // Returns an empty list when no search item is set on the view model.
            if (SearchItem == null)
            {
                return searchCriterias;
            }
            if (searchItem.AdvancedSearchCriterias != null)
            {
                foreach (ISearchTerm searchTerm in searchItem.AdvancedSearchCriterias)
                {
                    // Unsupported criteria still appear, as their label followed by the localized
                    // not-supported text, so the user can see that the term was ignored.
                    if (!AdvancedSearchViewModelFactory.IsSupportedAdvancedSearchCriteria(searchTerm.Id.ToString(), searchItem.SearchType))
                    {
                        searchCriterias.Add(searchTerm.CriteriaLabelText + LocalizableResources.NOT_SUPPORTED_ADVANCED_SEARCH_TERM);
                        continue;
                    }
                    string criteriaText = GenerateAdvancedSearchCriteriaText(searchTerm);
                    // Terms that produce no text at all are left out of the list.
                    if (!String.IsNullOrEmpty(criteriaText))
                    {
                        searchCriterias.Add(criteriaText);
                    }
                }
            }
            return searchCriterias;
        }

        private string GenerateAdvancedSearchCriteriaText(ISearchTerm searchTerm)
        {
            string criteriaText = String.Empty;
            if (searchTerm == null)
            {
                return criteriaText;
            }
            // Builds "label: verb values". For example, a label Title, a verb text Contains and a
            // value report give Title: contains "report". The verb is lower-cased only when a
            // label comes before it.
            criteriaText = GetAdvancedSearchText(searchTerm.CriteriaLabelText);
            string verbText = GetAdvancedSearchText(GetAdvancedSearchVerbText(searchTerm));
            if (!String.IsNullOrEmpty(criteriaText) && !String.IsNullOrEmpty(verbText))
            {
                criteriaText += ": " + verbText.ToLower();
            }
            else
            {
                criteriaText += verbText;
            }
            string valuesText = GetAdvancedSearchValues(searchTerm);
            // When either part is empty, the parts are joined without a space. For example, a
            // blank label with values "5" gives just "5".
            if (!String.IsNullOrEmpty(criteriaText) && !String.IsNullOrEmpty(valuesText))
            {
                criteriaText += " " + valuesText;
            }
            else
            {
                criteriaText += valuesText;
            }
            return criteriaText;
        }

        /// <summary>
        /// Turns a null text into an empty string and returns any other text unchanged.
        /// </summary>
        private static string GetAdvancedSearchText(string text)
        {
            string verbText = String.Empty;
            if (String.IsNullOrEmpty(text))
            {
                return verbText;
            }
            return text;
        }

        private string GetAdvancedSearchVerbText(ISearchTerm searchTerm)
        {
            string verbText = String.Empty;
            if (searchTerm == null)
            {
                return verbText;
            }
            // The verb text is looked up in the dictionary for the term's control type, so a verb
            // not listed for that type gives an empty string.
            verbText = GetSearchVerbDisplayText(AdvancedSearchCtrlFactory.GetControlTypeFromId(searchTerm.Id), searchTerm.Verb);
            if (AdvancedSearchCtrlFactory.GetControlTypeFromId(searchTerm.Id) == ControlType.Date)
            {
                // Relative date verbs are quoted, since no date value follows them. Verbs such as
                // On or Between stay bare and are followed by their dates.
                if (searchTerm.Verb == SearchVerb.Today || searchTerm.Verb == SearchVerb.Yesterday ||
                    searchTerm.Verb == SearchVerb.Last30Days || searchTerm.Verb == SearchVerb.Last7Days)
                {
                    verbText = "\"" + verbText + "\"";
                }
            }
            return verbText;
        }

        private static string GetAdvancedSearchValues(ISearchTerm searchTerm)
        {
            string valuesText = String.Empty;
            if (searchTerm == null)
            {
                return valuesText;
            }
            switch (AdvancedSearchCtrlFactory.GetControlTypeFromId(searchTerm.Id))
            {
                case ControlType.Text:
                    // Text values are quoted and joined with commas. Values that are not strings
                    // are dropped.
                    return String.Join(",", FormatAdvSrchValText(searchTerm.Values));
                case ControlType.Numeric:
                    // A range joins its two quoted values with " & ". For example, "1" and "5"
                    // give "1" & "5".
                    if (searchTerm.Verb == SearchVerb.Between)
                    {
                        return String.Join(" & ", FormatAdvSrchValText(searchTerm.Values)).Trim();
                    }
                    else
                    {
                        return String.Join(" ", FormatAdvSrchValText(searchTerm.Values));
                    }
                case ControlType.Boolean:
                    // Exactly one non-null value is read as Yes or No, and anything else shows
                    // Any. Boolean terms have no verb text, so a label Archived with true becomes
                    // Archived : "Yes".
                    if (searchTerm.Values != null && searchTerm.Values.Count == 1 && searchTerm.Values[0] != null)
                    {
                        bool blnValue = Convert.ToBoolean(searchTerm.Values[0]);
                        if (blnValue == true)
                        {
                            return ": \"Yes\"";
                        }
                        else
                        {
                            return ": \"No\"";
                        }
                    }
                    else
                    {
                        return ": \"Any\"";
                    }
                case ControlType.Date:
                    // Dates use DateTime.ToShortDateString, so the text follows the current
                    // culture's short date format. Values that are not DateTime are dropped.
                    var criteriaTextValues = ConvertDatesAdvSrchValToText(searchTerm.Values);
                    if (searchTerm.Verb == SearchVerb.Between)
                    {
                        return String.Join(" & ", criteriaTextValues).Trim();
                    }
                    else
                    {
                        return String.Join(" ", criteriaTextValues);
                    }
                case ControlType.Multiple:
                    var mulSelValues = ConvertMultiSelAdvSrchValToText(searchTerm);
                    // IsOneOf joins the quoted names with spaces. Other verbs join with commas,
                    // and Is only ever yields one name.
                    if (searchTerm.Verb == SearchVerb.IsOneOf)
                    {
                        return string.Join(" ", mulSelValues).Trim();
                    }
                    else
                    {
                        return string.Join(",", mulSelValues);
                    }
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Wraps each string value in double quotes. A null or empty input returns an empty list.
        /// </summary>
        private static List<object> FormatAdvSrchValText(List<object> values)
        {
            List<object> advSrchValText = new List<object>();
            if (values == null || values.Count == 0)
            {
                return advSrchValText;
            }
            foreach (var objValue in values)
            {
                if (objValue is string strValue)
                {
                    advSrchValText.Add("\"" + strValue + "\"");
                }
            }
            return advSrchValText;
        }

        private static List<object> ConvertDatesAdvSrchValToText(List<object> values)
        {
            List<object> advSrchValText = new List<object>();
            if (values == null || values.Count == 0)
            {
                return advSrchValText;
            }
            foreach (var objValue in values)
            {
                if (objValue is DateTime dtValue)
                {
                    advSrchValText.Add("\"" + dtValue.ToShortDateString() + "\"");
                }
            }
            return advSrchValText;
        }

        private static List<object> ConvertMultiSelAdvSrchValToText(ISearchTerm searchTerm)
        {
            List<object> advSrchValText = new List<object>();
            if (searchTerm == null || searchTerm.MultiSelectedItems == null)
            {
                return advSrchValText;
            }
            // For Is, MultiSelectedItems must be a single record. For IsOneOf, it must be a List
            // of records. Any other shape or verb gives no values.
            if (searchTerm.Verb == SearchVerb.Is)
            {
                if (searchTerm.MultiSelectedItems is IAdvancedSearchMultiSelectWndwRecordModel objValue)
                {
                    advSrchValText.Add("\"" + objValue.DisplayText + "\"");
                    return advSrchValText;
                }
            }
            if (searchTerm.Verb == SearchVerb.IsOneOf)
            {
                if (searchTerm.MultiSelectedItems is List<IAdvancedSearchMultiSelectWndwRecordModel> objValues)
                {
                    foreach (var objItem in objValues)
                    {
                        advSrchValText.Add("\"" + objItem.DisplayText + "\"");
                    }
                }
            }
            return advSrchValText;
        }

        private string GetSearchVerbDisplayText(ControlType controlType, SearchVerb searchVerb)
        {
            // Boolean and unknown control types have no verb dictionary and get empty verb text.
            switch (controlType)
            {
                case ControlType.Text:
                    return SearchSearchVerb(searchVerb, _textCtrlSearchVerbs);
                case ControlType.Numeric:
                    return SearchSearchVerb(searchVerb, _numericCtrlSearchVerbs);
                case ControlType.Date:
                    return SearchSearchVerb(searchVerb, _dateCtrlSearchVerbs);
                case ControlType.Multiple:
                    return SearchSearchVerb(searchVerb, _multiSelectCtrlSearchVerbs);
                default:
                    return string.Empty;
            }
        }

        private static string SearchSearchVerb(SearchVerb searchVerb, Dictionary<SearchVerb, string> searchVerbDictionary)
        {
            // A missing or empty dictionary, or a verb not in it, gives an empty string, never an
            // exception.
            if (searchVerbDictionary == null || searchVerbDictionary.Count == 0 || !searchVerbDictionary.ContainsKey(searchVerb))
            {
                return string.Empty;
            }
            return searchVerbDictionary[searchVerb];
        }

        /// <summary>
        /// Verb labels for each control type. Between appears in both the numeric and the date
        /// tables, each with the same localized label.
        /// </summary>
        private readonly Dictionary<SearchVerb, string> _textCtrlSearchVerbs = new Dictionary<SearchVerb, string>()
        {
            { SearchVerb.Contains, LocalizableResources.NATIVE_FILE_PICKER_ADVANCED_CONTAINS_LABEL },
            { SearchVerb.ExactlyMatch, LocalizableResources.NATIVE_FILE_PICKER_ADVANCED_CONTAINS_EXAC_LABEL },
            { SearchVerb.NotContains, LocalizableResources.NATIVE_FILE_PICKER_ADVANCED_D_N_CONTAINS_LABEL }
        };

        private readonly Dictionary<SearchVerb, string> _numericCtrlSearchVerbs = new Dictionary<SearchVerb, string>()
        {
            { SearchVerb.Is, LocalizableResources.NATIVE_FILE_PICKER_IS_LABEL },
            { SearchVerb.GreaterThan, LocalizableResources.NATIVE_FILE_PICKER_GREATER_LABEL },
            { SearchVerb.LessThan, LocalizableResources.NATIVE_FILE_PICKER_LESS_THAN_LABEL },
            { SearchVerb.Between, LocalizableResources.NATIVE_FILE_PICKER_BETWEEN_LABEL },
            { SearchVerb.MultipleValues, LocalizableResources.NATIVE_FILE_PICKER_MULTIPLE_VALUES_LABEL }
        };

        private readonly Dictionary<SearchVerb, string> _dateCtrlSearchVerbs = new Dictionary<SearchVerb, string>()
        {
            { SearchVerb.Today, LocalizableResources.FILTER_ITEM_TODAY },
            { SearchVerb.Yesterday, LocalizableResources.FILTER_ITEM_YESTERDAY },
            { SearchVerb.Last7Days, LocalizableResources.FILTER_ITEM_LAST_7_DAYS },
            { SearchVerb.Last30Days, LocalizableResources.FILTER_ITEM_LAST_30_DAYS },
            { SearchVerb.On, LocalizableResources.NATIVE_FILE_PICKER_EXACT_DATE_LABEL },
            { SearchVerb.After, LocalizableResources.NATIVE_FILE_PICKER_AFTER_DATE_LABEL },
            { SearchVerb.Before, LocalizableResources.NATIVE_FILE_PICKER_BEFORE_DATE_LABEL },
            { SearchVerb.Between, LocalizableResources.NATIVE_FILE_PICKER_BETWEEN_LABEL }
        };

        private readonly Dictionary<SearchVerb, string> _multiSelectCtrlSearchVerbs = new Dictionary<SearchVerb, string>()
        {
            { SearchVerb.Is, LocalizableResources.NATIVE_FILE_PICKER_IS_LABEL },
            { SearchVerb.IsOneOf, LocalizableResources.NATIVE_FILE_PICKER_IS_ONE_OF_LABEL }
        };

        /// <summary>
        /// Templates whose "{0}" marker is replaced by the search type or container name in the
        /// SearchItem setter.
        /// </summary>
        private readonly string _noMatchesText = LocalizableResources.NATIVE_FILE_PICKER_NO_RECORD_FOUND_LABEL;
        private readonly string _scopeText = LocalizableResources.NATIVE_FILE_PICKER_SEARCH_SCOPE_LABEL;
        private string _noResultSearchTitleText = string.Empty;
        public string NoResultSearchTitleText
        {
            get { return _noResultSearchTitleText; }
            set { SetField(ref _noResultSearchTitleText, value); }
        }

        private string _noResultSearchScopeText = string.Empty;
        public string NoResultSearchScopeText
        {
            get { return _noResultSearchScopeText; }
            set { SetField(ref _noResultSearchScopeText, value); }
        }

        private string _noResultSearchTextSearchText = string.Empty;
        public string NoResultSearchTextSearchText
        {
            get { return _noResultSearchTextSearchText; }
            set { SetField(ref _noResultSearchTextSearchText, value); }
        }

        /// <summary>
        /// Set only by the SearchItem setter, which hides the scope line unless a container scope
        /// is shown.
        /// </summary>
        private Visibility _noResultSearchTextScopeVisbility;
        public Visibility NoResultSearchTextScopeVisbility
        {
            get { return _noResultSearchTextScopeVisbility; }
            set { SetField(ref _noResultSearchTextScopeVisbility, value); }
        }

        /// <summary>
        /// The SearchItem setter clears this list in place before reassigning it, so any holder of
        /// the old list instance sees it emptied.
        /// </summary>
        private List<string> _searchCriteria = new List<string>();
        public List<string> SearchCriteria
        {
            get { return _searchCriteria; }
            set { SetField(ref _searchCriteria, value); }
        }
        
        private SearchItem _searchItem;
        public SearchItem SearchItem
        {
            get
            {
                return _searchItem;
            }
            set
            {
                _searchItem = value;
                // Clearing runs before the null check, so setting null empties the criteria but
                // keeps the previous title and scope texts.
                SearchCriteria.Clear();
                if(_searchItem == null) { return; }
                
                // The tab's display text is preferred, and the search type name is the fallback.
                // Both are lower-cased before they replace "{0}".
                if (!String.IsNullOrEmpty(_searchItem.SearchTabDisplayText))
                { NoResultSearchTitleText = _noMatchesText.Replace("{0}", _searchItem.SearchTabDisplayText.ToLower()); }
                else
                { NoResultSearchTitleText = _noMatchesText.Replace("{0}", _searchItem.SearchType.ToString().ToLower()); }

                // Without a container id, the scope text is kept with its "{0}" marker and the
                // scope line is hidden.
                if (String.IsNullOrEmpty(_searchItem.ContainerId))
                {
                    NoResultSearchScopeText = _scopeText;
                    NoResultSearchTextScopeVisbility = Visibility.Collapsed;
                }
                else if (CurrentContainer != null && CurrentContainer.SelectedFilters.ContainsKey("scope"))
                {
                    NoResultSearchScopeText = _scopeText.Replace("{0}", _searchItem.ContainerName);
                    NoResultSearchTextScopeVisbility = Visibility.Visible;
                }
                else
                {
                    NoResultSearchTextScopeVisbility = Visibility.Collapsed;
                }
                
                // Searches not started from the advanced panel show one breadcrumb label. Every
                // occurrence of the raw search text in that label is wrapped in double quotes.
                if (_searchItem.SearchItemsSource != TabBarSearchItemsSource.AdvancedSearchPanel)
                {
                    var obj = new FilePickerToolBarViewModel(IWEnumFormType.IWEFTUnknown);
                                        var rawSearchText = obj.GetRawSearchText(_searchItem.SearchText);
                    SearchCriteria = new List<string>() { obj.GenerateBreadCrumbSearchResultLabel(_searchItem.SearchType, _searchItem.SearchText).Replace(rawSearchText, '"' + rawSearchText + '"') };
                }
                else
                {
                    // Searches from the advanced panel show one line per criterion, built from the
                    // search item's advanced criteria.
                    SearchCriteria = GetAdvancedSearchCriterias(_searchItem);
                }
            }
        }

        
    }
}
