/*
 * Builds and caches the columns the file picker grid shows for each container kind, and saves a
 * user's changed column choice. The column lists live in a static dictionary shared by all
 * instances and keyed by localized container labels. Initialize fills it with hard-coded defaults,
 * then replaces entries with the logged-in user's layouts fetched from the server. GetColumns
 * picks a list by the container's interface type. UpdateConfiguredFields writes a new layout,
 * persists it and empties the cache, so the next GetColumns rebuilds it through Initialize.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using weldaVo.IWInterfaces;
using weldaVo.iwFilePicker.Common;
using weldaVo.iwObjects;
using Common = weldaVo.iwFilePicker.Common;
using LocalRes = weldaVo.Common.Properties.LocalizableResources;

namespace weldaVo.iwFilePicker.DataGrid
{
   

    public class CFilePickerGridColumns : IFilePickerGridColumns
    {
        private readonly IWRestAgency _agency;
        private readonly IWWeldaVoServer _serverInstance;
        /// <summary>
        /// Holds the per-user layout object from the server. It is static so SetGridViewColumns
        /// edits the same object Initialize read. When the server returned none it is null, and
        /// SetGridViewColumns then does nothing.
        /// </summary>
        private static IWGridViewFields _GridViewColumns;

        /// <summary>
        /// These localized labels are used only as keys into DtColumns. Every writer and reader of
        /// a container kind's entry must use the same label, or lookups miss.
        /// </summary>
        private readonly string _sDocuments = LocalRes.BROWSE_DOCUMENTS;
        private readonly string _sMyFavorites = LocalRes.NATIVE_FILE_PICKER_MY_FAVORITES;
        private readonly string _sEMails = LocalRes.NATIVE_FILE_PICKER_EMAILS;
        private readonly string _sCustom1 = LocalRes.NATIVE_FILE_PICKER_CUSTOM1_LABEL;
        private readonly string _sMyMatters = LocalRes.FILTER_DEFAULT_NAME_MY_MATTERS;
        private readonly string _sFolder = LocalRes.FolderLabel;
        private readonly string _sWorkspace = LocalRes.WorkspaceLabel;
        private readonly string _sDefaultColumns = LocalRes.NATIVE_FILE_PICKER_DEFAULT_COLUMNS;

        /// <summary>
        /// Set only at the end of a fully successful Initialize. A failed run leaves it false, so
        /// the next constructor call retries.
        /// </summary>
        private static bool _Initialized = false;
        /// <summary>
        /// Caches column lists by container label and is shared by every instance.
        /// UpdateConfiguredFields clears it, and GetColumns refills it through Initialize when it
        /// finds it empty.
        /// </summary>
        private static readonly Dictionary<string, List<IFilePickerGridColumn>> DtColumns =
            new Dictionary<string, List<IFilePickerGridColumn>>(10);
        /// <summary>
        /// Maps an attribute ID to its lowercased caption. It and the reverse map below are filled
        /// once by GetCaptionsForProfileAttributes.
        /// </summary>
        private static readonly Dictionary<WSProfileAttributeID, string> _dtCaptionsAttributesMapping =
            new Dictionary<WSProfileAttributeID, string>(50);

        private static readonly Dictionary<string, WSProfileAttributeID> _dtAttributesCaptionsMapping =
            new Dictionary<string, WSProfileAttributeID>(50);

        /// <summary>
        /// A replaceable factory; the default builds this type through its protected constructor.
        /// </summary>
        public static Func<IWWeldaVoServer, IFilePickerGridColumns> CreateInstance { get; set; } = serverInstance => new CFilePickerGridColumns(serverInstance);


        /// <summary>
        /// Reads RestAgency before anything else, so a null serverInstance throws here.
        /// Initialization runs at most once per process unless an earlier attempt failed.
        /// </summary>
        protected CFilePickerGridColumns(IWWeldaVoServer serverInstance)
        {
            _agency = serverInstance.RestAgency;
            _serverInstance = serverInstance;
            if (!_Initialized)
                Initialize();
        }

        /// <summary>
        /// Each AddColumnsFor method catches its own errors, so one failure does not stop the rest.
        /// For example, Dictionary.Add rejecting a key left from an earlier partial run only
        /// affects that one list.
        /// </summary>
        private void AddDefaultColumnsForAllContainers()
        {
            try
            {
                AddColumnsForMyMatters();
                AddColumnsForMyFavorites();
                AddColumnsForWorkspace();
                AddColumnsForFolder();
                AddColumnsForDocuments();
                AddColumnsForEMails();
                AddColumnsForDefaultColumns();
            }

            catch (Exception)
            {
                // ignored
            }
        }

        


        /// <summary>
        /// Order matters here. The profile mappings must exist before attribute lookups use them,
        /// and defaults must be in DtColumns before server layouts overwrite them by key. A server
        /// list that is null or empty keeps that container's default, and the Custom1 entry exists
        /// only if the server supplies one.
        /// </summary>
        protected void Initialize()
        {
            try {
				MasterProfileMapping.CreateProfileIDFieldNameMappingForBinding();
                CDefaultViewFields.FindMissingFields(MasterProfileMapping.SAllProfileMapping);
	
                // hard codes the columns for each type of container.
                AddDefaultColumnsForAllContainers();
                // Server calls start here. If one throws, the remaining steps are skipped, leaving
                // _Initialized false with the defaults already added.
                IWRestSettingAgent objAgent = _agency.SettingAgent;
                GetCaptionsForProfileAttributes();
                _GridViewColumns = objAgent.GetGridColumnHeaders(_serverInstance.LoginUserID);

                if (_GridViewColumns != null)
                {
                    UpdateColumnsList(_sDocuments, _GridViewColumns.DocumentList);
                    UpdateColumnsList(_sMyFavorites, _GridViewColumns.Document_ShortcutList);
                    UpdateColumnsList(_sEMails, _GridViewColumns.EMailList);
                    UpdateColumnsList(_sFolder,  _GridViewColumns.FolderList);
                    UpdateColumnsList(_sCustom1, _GridViewColumns.Custom1List);
                    UpdateColumnsList(_sWorkspace, _GridViewColumns.WorkspaceList);
                    UpdateColumnsList(_sMyMatters, _GridViewColumns.Workspace_ShortcutList);
                }

                _Initialized = true;
            }

            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Fills both caption maps by walking every attribute ID from imProfileDocNum to
        /// DOC_ATTR_WKLAST_ACCESSED, skipping IDs without a caption. It returns at once if the maps
        /// are already filled, so the walk runs once per process.
        /// </summary>
        protected void GetCaptionsForProfileAttributes()
        {
            try {
				if (_dtCaptionsAttributesMapping.Count > 0)
					return;

				for (var i = WSProfileAttributeID.imProfileDocNum; i <= WSProfileAttributeID.DOC_ATTR_WKLAST_ACCESSED; i++)	{
					var a_sCaption = _serverInstance.Captions.GetLabelByID(i);
					if (string.IsNullOrEmpty(a_sCaption))
						continue;

					// A repeated caption makes the reverse Add throw after the forward Add has
					// succeeded. For example, if IDs 3 and 7 both read "Author", both map forward
					// to "author", but "author" maps back only to 3.
					try {
						_dtCaptionsAttributesMapping.Add(i, a_sCaption.ToLower());
						_dtAttributesCaptionsMapping.Add(a_sCaption.ToLower(), i);
					} catch (Exception ) {
					}
				}
			}

			catch (Exception) {
                // ignored
            }
        }

        

        /// <summary>
        /// Rebuilds the list for sType from the server's fields and replaces the cached entry. An
        /// ImageKey image column is placed first whatever the server list holds.
        /// </summary>
        protected void UpdateColumnsList(string sType, IWGridViewField[] owGridViewField)
        {
            try
            {
                if (owGridViewField == null || owGridViewField.Length == 0)
                    return;

                List<IFilePickerGridColumn> cFilePickerGridColumns =
                    new List<IFilePickerGridColumn>(5) { new CFilePickerGridColumn(@"ImageKey", @"ImageKey", DataGridColumnType.Image) };

                foreach (IWGridViewField gridViewField in owGridViewField)
                {
                    CFilePickerGridColumn column =
                        new CFilePickerGridColumn(
                            ColumnDisplayNameMapping.GetColumnHeader(gridViewField.Name),
                            ColumnDisplayNameMapping.GetColumnName(gridViewField.Name),
                            GetColumnType(gridViewField.Name));
                    // A column without an ID gets one looked up by the raw server field name.
                    if (!column.ID.HasValue)
                    {
                        column.ID = GetWSProfileAttributeID(gridViewField.Name);
                    }

                    // A column whose Name matches an earlier one is dropped, so the first
                    // occurrence is kept.
                    if (!cFilePickerGridColumns.Any((c) => c.Name == column.Name)) 
                        cFilePickerGridColumns.Add(column);
                }

                if (cFilePickerGridColumns.Count > 0)
                    DtColumns[sType] = cFilePickerGridColumns;
            }

            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// The general mapping is checked first and wins when both mappings hold the name; the
        /// result is null when neither holds it.
        /// </summary>
        private WSProfileAttributeID? GetWSProfileAttributeID(string name)
        {
            string columnValue = name;
            //  check and get from all profile mapping
            if (MasterProfileMapping.SAllProfileMapping.ContainsKey(columnValue))
            {
                return MasterProfileMapping.SAllProfileMapping[columnValue];
            }

            //  check and get from  eMail profile mapping
            if (MasterProfileMapping.SEMailProfileMapping.ContainsKey(columnValue))
            {
                return MasterProfileMapping.SEMailProfileMapping[columnValue];
            }

            return null;
        }

        /// <summary>
        /// Comparisons are ordinal and case-sensitive, so "docstatus" falls through to Text. Every
        /// field other than the three named here is Text.
        /// </summary>
        private DataGridColumnType GetColumnType(string sColumn)
        {
            DataGridColumnType columnType = DataGridColumnType.Text;
            if (string.CompareOrdinal(sColumn, @"ImageKey") == 0 || string.CompareOrdinal(sColumn, @"DocStatus") == 0)
            {
                columnType = DataGridColumnType.Image;
            }
            else if (string.CompareOrdinal(sColumn, @"CheckedOut") == 0)
            {
                columnType = DataGridColumnType.CheckBox;
            }

            return columnType;
        }

        /// <summary>
        /// Each hard-coded list starts with an ImageKey image column. Dictionary.Add throws if the
        /// key is already present; the catch swallows it and the existing list stays.
        /// </summary>
        private void AddColumnsForMyMatters()
        {
            try
            {
                List<IFilePickerGridColumn> cFilePickerGridColumns =
                    new List<IFilePickerGridColumn>(5)
                    {
                        new CFilePickerGridColumn(@"ImageKey", @"ImageKey", DataGridColumnType.Image),
                        new CFilePickerGridColumn(LocalRes.NATIVE_FILE_PICKER_NAMELABEL, "name", DataGridColumnType.Text),
                        new CFilePickerGridColumn(LocalRes.NATIVE_FILE_PICKER_AUTHOR_LABEL, "author", DataGridColumnType.Text)
                    };

                DtColumns.Add(_sMyMatters, cFilePickerGridColumns);
            }

            catch (Exception)
            {
                // ignored
            }
        }

        private void AddColumnsForDefaultColumns()
        {
            try
            {
                List<IFilePickerGridColumn> cFilePickerGridColumns =
                    new List<IFilePickerGridColumn>(5)
                    {
                        new CFilePickerGridColumn(@"ImageKey", @"ImageKey", DataGridColumnType.Image),
                        new CFilePickerGridColumn(LocalRes.NATIVE_FILE_PICKER_NAMELABEL, "name", DataGridColumnType.Text)
                    };

                DtColumns.Add(_sDefaultColumns, cFilePickerGridColumns);
            }

            catch (Exception)
            {
                // ignored
            }
        }

        private void AddColumnsForMyFavorites()
        {
            try
            {
                List<IFilePickerGridColumn> cFilePickerGridColumns =
                    new List<IFilePickerGridColumn>(5)
                    {
                        new CFilePickerGridColumn(@"ImageKey", @"ImageKey", DataGridColumnType.Image),
                        new CFilePickerGridColumn(LocalRes.NATIVE_FILE_PICKER_NAMELABEL, "name", DataGridColumnType.Text)
                    };

                DtColumns.Add(_sMyFavorites, cFilePickerGridColumns);
            }

            catch (Exception)
            {
                // ignored
            }
        }

        private void AddColumnsForDocuments()
        {
            try
            {
                List<IFilePickerGridColumn> cFilePickerGridColumns =
                    new List<IFilePickerGridColumn>(5)
                    {
                        new CFilePickerGridColumn(@"ImageKey", @"ImageKey", DataGridColumnType.Image),
                        new CFilePickerGridColumn(LocalRes.NATIVE_FILE_PICKER_TITLE, "title", DataGridColumnType.Text),
                        new CFilePickerGridColumn(LocalRes.NATIVE_FILE_PICKER_DOCUMENT_NUMBER, "documentnumber",
                            DataGridColumnType.Text),
                        new CFilePickerGridColumn(LocalRes.NATIVE_FILE_PICKER_CREATED_DATE, "create_date",
                            DataGridColumnType.Text),
                        new CFilePickerGridColumn(LocalRes.NATIVE_FILE_PICKER_VERSION, "version",
                            DataGridColumnType.Text),
                        new CFilePickerGridColumn(LocalRes.NATIVE_FILE_PICKER_FILE_SIZE, "filesize",
                            DataGridColumnType.Text),
                        new CFilePickerGridColumn(LocalRes.NATIVE_FILE_PICKER_WORKSPACE_NAME, "workspacename",
                            DataGridColumnType.Text),
                    };
                DtColumns.Add(_sDocuments, cFilePickerGridColumns);
            }

            catch (Exception)
            {
                // ignored
            }
        }

        private void AddColumnsForEMails()
        {
            try
            {
                List<IFilePickerGridColumn> cFilePickerGridColumns =
                    new List<IFilePickerGridColumn>(5)
                    {
                        new CFilePickerGridColumn(@"ImageKey", @"ImageKey", DataGridColumnType.Image),
                        new CFilePickerGridColumn(LocalRes.NATIVE_FILE_PICKER_DOC_STATUS, "DocStatus",
                            DataGridColumnType.Image),
                        new CFilePickerGridColumn(LocalRes.NATIVE_FILE_PICKER_FROM, "from", DataGridColumnType.Text),
                        new CFilePickerGridColumn(LocalRes.NATIVE_FILE_PICKER_TO, "to", DataGridColumnType.Text),
                        new CFilePickerGridColumn(LocalRes.NATIVE_FILE_PICKER_SUBJECT, "subject", DataGridColumnType.Text),
                        new CFilePickerGridColumn(LocalRes.NATIVE_FILE_PICKER_RECEIVED, "received", DataGridColumnType.Text)
                    };

                DtColumns.Add(_sEMails, cFilePickerGridColumns);
            }

            catch (Exception)
            {
                // ignored
            }
        }


        private void AddColumnsForFolder()
        {
            try
            {
                List<IFilePickerGridColumn> cFilePickerGridColumns =
                    new List<IFilePickerGridColumn>(5)
                    {
                        new CFilePickerGridColumn(@"ImageKey", @"ImageKey", DataGridColumnType.Image),
                        new CFilePickerGridColumn(LocalRes.NATIVE_FILE_PICKER_NAMELABEL, "name", DataGridColumnType.Text),
                        new CFilePickerGridColumn(LocalRes.NATIVE_FILE_PICKER_WORKSPACE_NAME, "workspacename",
                            DataGridColumnType.Text),
                        new CFilePickerGridColumn(LocalRes.NATIVE_FILE_PICKER_AUTHOR_LABEL, "author", DataGridColumnType.Text),
                    };

                DtColumns.Add(_sFolder, cFilePickerGridColumns);
            }

            catch (Exception)
            {
                // ignored
            }
        }

        private void AddColumnsForWorkspace()
        {
            try
            {
                List<IFilePickerGridColumn> cFilePickerGridColumns =
                    new List<IFilePickerGridColumn>(5)
                    {
                        new CFilePickerGridColumn(@"ImageKey", @"ImageKey", DataGridColumnType.Image),
                        new CFilePickerGridColumn(LocalRes.NATIVE_FILE_PICKER_CLIENT_ID, "custom1", DataGridColumnType.Text),
                        new CFilePickerGridColumn(LocalRes.NATIVE_FILE_PICKER_MATTER_ID, "custom2", DataGridColumnType.Text),
                        new CFilePickerGridColumn(LocalRes.NATIVE_FILE_PICKER_NAMELABEL, "name", DataGridColumnType.Text),
                        new CFilePickerGridColumn(LocalRes.TOOLTIP_CLIENT, "client", DataGridColumnType.Text),
                        new CFilePickerGridColumn(LocalRes.labelMatterNoHotKey, "matter", DataGridColumnType.Text),
                        new CFilePickerGridColumn(LocalRes.NATIVE_FILE_PICKER_AUTHOR_LABEL, "author", DataGridColumnType.Text),
                    };

                DtColumns.Add(_sWorkspace, cFilePickerGridColumns);
            }

            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// The first matching type test wins, and ToArray returns a copy, so callers cannot change
        /// the cached list. A missing key, for example after a failed Initialize, throws inside the
        /// try and the method returns an empty array.
        /// </summary>
        public IFilePickerGridColumn[] GetColumns(IFilePickerContainer oContainer)
        {
            var gridColumns = new List<IFilePickerGridColumn>(1);
            try
            {
                // An empty cache means UpdateConfiguredFields cleared it or nothing was added yet.
                // In that case Initialize runs again, including the server fetch.
                if (DtColumns.Count == 0)
                    Initialize();

                if (oContainer is IFilePickerMyMatters || oContainer is IFilePickerRecentWorkSpaces)
                {
                    gridColumns = DtColumns[_sMyMatters];
                }

                else if (oContainer is IFilePickerRecentDocuments || oContainer is IFilePickerSearchDocuments)
                {
                    gridColumns = DtColumns[_sDocuments];
                }

                else if (oContainer is IFilePickerFolder || oContainer is IFilePickerRecentFolders || oContainer is IFilePickerBrowseFolders)
                {
                    gridColumns = DtColumns[_sFolder];
                }

                else if (oContainer is IFilePickerWorkSpace)
                {
                    gridColumns = DtColumns[_sWorkspace];
                }

                else if (oContainer is IFilePickerRecentEMails)
                {
                    gridColumns = DtColumns[_sEMails];
                }

                else if (oContainer is IFilePickerMyFavorites)
                {
                    gridColumns = DtColumns[_sMyFavorites];
                }

                else if (oContainer is IFilePickerRecentClients && DtColumns.ContainsKey(_sCustom1))
                {
                    gridColumns = DtColumns[_sCustom1];
                }
                
                else
                {
                    gridColumns = DtColumns[_sDefaultColumns];
                }
            }

            catch (Exception)
            {
                // ignored
            }

            return gridColumns.ToArray();
        }

        /// <summary>
        /// Matches captions case-insensitively by lowercasing before the lookup. It returns null
        /// for an unknown caption, and also before any instance has filled the map. A null sName
        /// throws.
        /// </summary>
        public static WSProfileAttributeID? GetAttributeIDForFieldCaption(string sName)
        {
            string sKeyName = sName.ToLower();
            if (_dtAttributesCaptionsMapping.ContainsKey(sKeyName))
                return _dtAttributesCaptionsMapping[sKeyName];

            return null;
        }

        /// <summary>
        /// Keeps the order of listIDS and drops any ID that has no field name in the general
        /// mapping.
        /// </summary>
        private IWGridViewField[] GetViewField(WSProfileAttributeID[] listIDS)
        {
            List<IWGridViewField> listFields = new List<IWGridViewField>();

            foreach (WSProfileAttributeID oAttrID in listIDS)
            {
                string sbFieldName = GetMappedFieldNameForAttributeID(oAttrID);
                if (!string.IsNullOrEmpty(sbFieldName))
                    listFields.Add(new CWGridViewField(oAttrID, sbFieldName));
            }

            return listFields.ToArray<IWGridViewField>();
        }

        /// <summary>
        /// Does a linear reverse lookup, returning the first key in enumeration order whose value
        /// is oAttrID. When no key maps to it, the result is an empty string.
        /// </summary>
        private string GetMappedFieldNameForAttributeID(WSProfileAttributeID oAttrID)
        {
            string sName = "";
            if (MasterProfileMapping.SAllProfileMapping.ContainsValue(oAttrID))
            {
                return
                    MasterProfileMapping.SAllProfileMapping
                        .Where((k) => k.Value == oAttrID)
                        .Select((s) => s.Key)
                        .FirstOrDefault();
            }
   
            return sName;
        }



        /// <summary>
        /// Updates the in-memory layout, persists it, then clears the cache so the next GetColumns
        /// rebuilds from the server. With resetClicked, an empty field list is stored instead.
        /// UpdateColumnsList ignores empty lists, so the hard-coded defaults stand if the server
        /// later returns it empty.
        /// </summary>
        public void UpdateConfiguredFields(IFilePickerContainer oContainer, WSProfileAttributeID[] listIDS, bool resetClicked = false) 
        {
            try
            {
                IWGridViewField[] objViews = resetClicked == false? GetViewField(listIDS) : new IWGridViewField[0];
                SetGridViewColumns(oContainer, objViews, listIDS);
                FilePickerDataServiceBase.WriteViewByType(oContainer, objViews);
                DtColumns.Clear();
            }
            catch (Exception) {
            }
        }

        /// <summary>
        /// Writes the new fields into the layout slot for the container kind. My matters and recent
        /// workspaces share the workspace shortcut slot, and folders and recent folders share the
        /// folder slot. E-mails are rebuilt from listIDS with the e-mail mapping, and any other
        /// kind is left unchanged.
        /// </summary>
        private void SetGridViewColumns(IFilePickerContainer oContainer, IWGridViewField[] listFields, WSProfileAttributeID[] listIDS)
        {
            if (_GridViewColumns == null)
                return;

            if (oContainer is IFilePickerMyMatters)
            {
                _GridViewColumns.Workspace_ShortcutList = listFields;
            }

            else if (oContainer is IFilePickerRecentWorkSpaces)
            {
                _GridViewColumns.Workspace_ShortcutList = listFields;
            }

            else if (oContainer is IFilePickerRecentDocuments || oContainer is IFilePickerSearchDocuments)
            {
                _GridViewColumns.DocumentList = listFields;
            }

            else if (oContainer is IFilePickerFolder)
            {
                _GridViewColumns.FolderList = listFields;
            }

            else if (oContainer is IFilePickerWorkSpace)
            {
                _GridViewColumns.WorkspaceList = listFields;
            }

            else if (oContainer is IFilePickerRecentEMails)
            {
                _GridViewColumns.EMailList = GetViewEmailField(listIDS);
            }

            else if (oContainer is IFilePickerMyFavorites)
            {
                _GridViewColumns.Document_ShortcutList = listFields;
            }

            else if (oContainer is IFilePickerRecentFolders)
            {
                _GridViewColumns.FolderList = listFields;
            }

            else if (oContainer is IFilePickerRecentClients)
            {
                _GridViewColumns.Custom1List = listFields;
            }
        }

        /// <summary>
        /// Works like GetViewField but takes names from the e-mail mapping, using the first
        /// matching key for each ID. IDs with no name there are dropped.
        /// </summary>
        private IWGridViewField[] GetViewEmailField(WSProfileAttributeID[] listIDS)
        {
            List<IWGridViewField> listFields = new List<IWGridViewField>();

            foreach (WSProfileAttributeID oAttrID in listIDS)
            {
                string sName = "";
                if (MasterProfileMapping.SEMailProfileMapping.ContainsValue(oAttrID))
                    sName
                        = MasterProfileMapping
                        .SEMailProfileMapping
                        .Where(s => s.Value == oAttrID)
                        .Select(s => s.Key).FirstOrDefault();

                if (!string.IsNullOrEmpty(sName))
                    listFields.Add(new CWGridViewField(oAttrID, sName));
            }

            return listFields.ToArray<IWGridViewField>();
        }
        

        internal static bool ColumnExists(string columnValue)
        {
            return true;
        }
    }
}
