/*
 * Builds the column lists shown by the add/remove columns dialog. A container is first mapped to a
 * type string, which selects a CDefaulConfigGridColumns holding available, default and required
 * profile names. GetConfiguredList starts from the saved view read through
 * FilePickerDataServiceBase. It falls back to the configured defaults, merges in the required
 * columns, and as a last resort takes the container's own grid columns. Profile name strings
 * become columns only when they match a WSProfileAttributeID name, and display names come from the
 * server's captions.
 */
using System;

using weldaVo.IWInterfaces;
using System.Collections.ObjectModel;
using weldaVo.iwFilePicker.AddRemoveColumn;
using System.Collections.Generic;
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.DataGrid;
using System.Linq;

namespace weldaVo.iwFilePicker.DataService
{
    public class ColumnSettingsService : IColumnSettingsService
    {
        private readonly IWWeldaVoServer _serverInstance;
        /// <summary>
        /// Instances can be made only through this settable delegate because the constructor is
        /// private. Replacing the delegate changes what every later caller receives.
        /// </summary>
        public static Func<IWWeldaVoServer, IColumnSettingsService> CreateInstance { get; set; } = (IWWeldaVoServer server) => new ColumnSettingsService(server);

        private ColumnSettingsService(IWWeldaVoServer server)
        {
            _serverInstance = server ?? throw new ArgumentNullException("server");
        }

        /// <summary>
        /// The steps run in this order: container config, saved view, defaults when the saved view
        /// is empty, required merge, final fallback. For example, with an empty saved view,
        /// defaults A and B, and required C, the result is A and B with ColumnOrder 1, then C with
        /// ColumnOrder 0 and IsRequiredColumn set.
        /// </summary>
        public ObservableCollection<FilePickerAddRemoveColumnDialogViewModel.Column> GetConfiguredList(IFilePickerContainer oContainer)
        {
            var containerColum = GetContainerColumnConfigurations(oContainer);
            var configured = GetColumSettingsFromRegistry(oContainer);
            configured = UpdateConfiguredWithDefaultColums(configured, GetDefaultColumns((containerColum != null) ? containerColum.GetDefaultColumns() : null));
            return ConfiguredList(containerColum, AddRequiredColumns(configured, containerColum), oContainer);
        }

        /// <summary>
        /// Required columns already in the list keep their position and order and are only flagged.
        /// Missing ones are appended at the end with ColumnOrder 0. The collection passed in is
        /// changed in place and also returned.
        /// </summary>
        private ObservableCollection<FilePickerAddRemoveColumnDialogViewModel.Column> AddRequiredColumns(ObservableCollection<FilePickerAddRemoveColumnDialogViewModel.Column> configured, IDefaulConfigGridColumns configGridColumns)
        {
            if (configGridColumns == null || !HasRquiredColumns(configGridColumns))
            {
                return configured;
            }

            var requiredColumns = GetGridViewFields(configGridColumns.GetRequiredColumns());

            if (requiredColumns.Count <= 0)
            {
                return configured;
            }
            foreach (var req in requiredColumns)
            {
                req.IsRequiredColumn = true;
                req.ColumnOrder = 0;
                if (configured.Any(c => c.ColumnId == req.ColumnId))
                {
                    if (configured.FirstOrDefault(cc => cc.ColumnId == req.ColumnId) is FilePickerAddRemoveColumnDialogViewModel.Column column)
                    {
                        column.IsRequiredColumn = true;
                    }
                }
                else
                {
                    configured.Add(req);
                }
            }
            return configured;
        }

        private ObservableCollection<FilePickerAddRemoveColumnDialogViewModel.Column> UpdateConfiguredWithDefaultColums(ObservableCollection<FilePickerAddRemoveColumnDialogViewModel.Column> columns, ObservableCollection<FilePickerAddRemoveColumnDialogViewModel.Column> defaultCols)
        {
            // Only an entirely empty saved view is replaced by the defaults. A non-empty one is
            // kept as it is, even if it lacks some default columns.
            if (columns.Count is 0)
            {
                return defaultCols;
            }
            return columns;
        }

        private bool HasRquiredColumns(IDefaulConfigGridColumns configGridColumns)
        {
            return configGridColumns != null && configGridColumns.GetRequiredColumns() != null && configGridColumns.GetRequiredColumns().Count > 0;
        }

        /// <summary>
        /// Names that are not WSProfileAttributeID members are dropped, so the result can be
        /// shorter than the input. A null list yields an empty collection.
        /// </summary>
        private ObservableCollection<FilePickerAddRemoveColumnDialogViewModel.Column> GetGridViewFields(List<string> list)
        {
            var iWGridViewFields = new List<IWGridViewField>();
            if (list != null)
            {
                foreach (var imProfileId in list)
                {
                    var imProfileIdEnumIndex = GetImProfileIdEnumIndex(imProfileId, typeof(WSProfileAttributeID));
                    if (imProfileIdEnumIndex >= 0)
                    {
                        var pCWGridViewField = new iwObjects.CWGridViewField((WSProfileAttributeID)imProfileIdEnumIndex, imProfileId);
                        iWGridViewFields.Add(pCWGridViewField);
                    }
                }
            }
            return GetColumns(iWGridViewFields);
        }

        private int GetImProfileIdEnumIndex(string imProfileId, Type enumType)
        {
            var result = -1;
            // Enum.IsDefined with a string matches member names exactly, including case. Anything
            // else returns -1, which callers treat as unknown.
            if (Enum.IsDefined(enumType, imProfileId))
            {
                result = (int)Enum.Parse(enumType, imProfileId);
            }
            return result;
        }

        private ObservableCollection<FilePickerAddRemoveColumnDialogViewModel.Column> GetColumSettingsFromRegistry(IFilePickerContainer oContainer)
        {
            // When the server is unreachable and the container is a workspace, the saved document
            // view is used. This matches GetContainerColumnConfigurations, which treats the same
            // case as "Documents".
            var columns = _serverInstance.IsReachable is false && oContainer is IFilePickerWorkSpace ? FilePickerDataServiceBase.ReadViewByType(WSTypes.WSTypes_Document) : FilePickerDataServiceBase.ReadViewByType(oContainer);
            return GetColumns(columns.ToList());
        }

        private ObservableCollection<FilePickerAddRemoveColumnDialogViewModel.Column> GetColumns(List<IWGridViewField> iWGridViewFields)
        {
            var cols = new ObservableCollection<FilePickerAddRemoveColumnDialogViewModel.Column>();
            foreach (var col in iWGridViewFields)
            {
                cols.Add(GetColumn(col));
            }
            return cols;
        }

        private FilePickerAddRemoveColumnDialogViewModel.Column GetColumn(IWGridViewField col)
        {
            // If Captions is null, the column gets a null display name instead of failing.
            var displayName = _serverInstance.Captions?.GetLabelByID(col.ID);
            return new FilePickerAddRemoveColumnDialogViewModel.Column() { ColumnId = col.ID, ColumnValue = col.Name, ColumnDisplayName = displayName };
        }

        /// <summary>
        /// Three-step fallback: a non-empty configured list wins, then the config's default names,
        /// then columns derived from the container's current grid.
        /// </summary>
        private ObservableCollection<FilePickerAddRemoveColumnDialogViewModel.Column> ConfiguredList(IDefaulConfigGridColumns configGridColumns, ObservableCollection<FilePickerAddRemoveColumnDialogViewModel.Column> configured, IFilePickerContainer oContainer)
        {
            if (configured != null && configured.Count > 0)
            {
                return configured;
            }

            if (configGridColumns != null &&
                configGridColumns.GetDefaultColumns() != null &&
                configGridColumns.GetDefaultColumns().Count > 0)
            {
                var defaultCol = configGridColumns.GetDefaultColumns();
                return GetDefaultColumns(defaultCol);
            }
            return ExistingConfigurations(oContainer);
        }

        private ObservableCollection<FilePickerAddRemoveColumnDialogViewModel.Column> GetDefaultColumns(List<string> defaultCol)
        {
            var cols = GetGridViewFields(defaultCol);
            foreach (var col in cols)
            {
                // Defaults get ColumnOrder 1, while AddRequiredColumns gives required columns 0.
                col.ColumnOrder = 1;
            }
            return cols;
        }

        private ObservableCollection<FilePickerAddRemoveColumnDialogViewModel.Column> ExistingConfigurations(IFilePickerContainer oContainer)
        {
            ObservableCollection<FilePickerAddRemoveColumnDialogViewModel.Column> existingConfigurations = new ObservableCollection<FilePickerAddRemoveColumnDialogViewModel.Column>();

            IFilePickerGridColumn[] oColumns = oContainer?.GetColumns();
            if (oColumns != null)
            {
                foreach (IFilePickerGridColumn oColumn in oColumns)
                {
                    // For ImageKey & DocStatus column we don't want them to appear in Add remove  colums.
                    // As they don't have profile field and no caption also.
                    // Hence manually checked and avoid it from displaying in Add remove columns.
                    if (oColumn.Name is "ImageKey"
                        || oColumn.Name is "DocStatus")
                        continue;

                    if (!oColumn.ID.HasValue)
                        continue;

                    // The first grid column with a given ID wins; later columns sharing that ID
                    // are skipped.
                    var exists = existingConfigurations.Any(c => c.ColumnId == oColumn.ID);
                    if (exists) continue;

                    string displayName = _serverInstance.Captions.GetLabelByID(oColumn.ID.Value);

                    existingConfigurations.Add(new FilePickerAddRemoveColumnDialogViewModel.Column()
                    {
                        ColumnId = oColumn.ID.Value,
                        ColumnValue = oColumn.Name,
                        ColumnDisplayName = displayName
                    });

                }
            }

            return existingConfigurations;
        }

        /// <summary>
        /// An empty container type yields null, and every caller then takes its fallback path.
        /// GetGridColumns(true) is called on the new instance before it is returned.
        /// </summary>
        private IDefaulConfigGridColumns GetContainerColumnConfigurations(IFilePickerContainer oContainer)
        {
            IDefaulConfigGridColumns containerColumn = null;
            string containerType;
            if (_serverInstance.IsReachable == false && oContainer is IFilePickerWorkSpace)
            {
                // Temporary workaround to set container type to Documents when the filepicker tab '
                // is launched from WorkSpace share.
                containerType = "Documents";
            }
            else
            {
                containerType = GetContainerType(oContainer);
            }

            if (!string.IsNullOrEmpty(containerType))
            {
                containerColumn = new CDefaulConfigGridColumns(containerType, true);
                containerColumn.GetGridColumns(true);
            }

            return containerColumn;
        }

        /// <summary>
        /// Checks run top to bottom and the first match wins. For example, a folder whose ViewType
        /// is "email" returns "Emails" even if it also implements IFilePickerDocuments. A null or
        /// unmatched container returns an empty string.
        /// </summary>
        internal static string GetContainerType(IFilePickerContainer oContainer)
        {
            if (oContainer is null)
            {
                return string.Empty;
            }

            if (oContainer is IFilePickerMyMatters)
            {
                return "MyWorkspaces";
            }

            if (oContainer is IFilePickerRecentWorkSpaces ||
                oContainer is IFilePickerWorkSpace ||
                oContainer is CFilePickerClient ||
                oContainer is IFilePickerSearchWorkSpaces ||
                oContainer is IFilePickerWorkspaces)
            {
                return "Workspaces";
            }

            if (oContainer is IFilePickerRecentEMails ||
                oContainer is CFilePickerEMails ||
                oContainer is IFilePickerBrowseEMails)
            {
                return "Emails";
            }

            if (oContainer is IFilePickerFolder oFolder)
            {
                if (oFolder.ViewType is "email")
                {
                    return "Emails";
                }

                // By this point ViewType is not "email", so this reduces to a documents interface
                // or a non-category folder. As a result, only category folders reach the Folders
                // and MyFavoritesAndCategories checks below.
                if ((oContainer is IFilePickerRecentDocuments || oContainer is IFilePickerSearchDocuments || oContainer is IFilePickerDocuments) ||
                    (oFolder.ViewType != "email" && oFolder.IsCategory is false))
                {
                    return "Documents";
                }

                if (oContainer is IFilePickerRecentFolders || oContainer is IFilePickerBrowseFolders || oContainer is IFilePickerWorkSpaceRootFolders)
                    return "Folders";

                if (oFolder.IsCategory || oContainer is IFilePickerMyFavorites)
                    return "MyFavoritesAndCategories";
            }
            else
            {
                if (oContainer is IFilePickerRecentDocuments || oContainer is IFilePickerSearchDocuments || oContainer is IFilePickerDocuments)
                {
                    return "Documents";
                }

                if (oContainer is IFilePickerRecentFolders || oContainer is IFilePickerBrowseFolders || oContainer is IFilePickerWorkSpaceRootFolders)
                {
                    return "Folders";
                }

                if (oContainer is IFilePickerMyFavorites)
                {
                    return "MyFavoritesAndCategories";
                }

                // Client containers map to the custom tab's column set only when they are not
                // folders.
                if (oContainer is IFilePickerRecentClients || oContainer is IFilePickerBrowseClients || oContainer is IFilePickerClients)
                {
                    return "CustomTabMetadata";
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// With a config, the allowed list is the union of available, default and required names;
        /// Distinct keeps the first occurrence, so order follows that sequence. Unknown names are
        /// dropped. Without a config, the built-in default view fields are used and their captions
        /// are filled in.
        /// </summary>
        public ObservableCollection<FilePickerAddRemoveColumnDialogViewModel.Column> GetAllowedViewList(IFilePickerContainer oContainer)
        {
            var columns = GetContainerColumnConfigurations(oContainer);
            var restrictedColumns = new ObservableCollection<FilePickerAddRemoveColumnDialogViewModel.Column>();
            if (columns != null)
            {
                var cols = new List<string>();
                cols.AddRange(columns.GetAvailableColumns() ?? new List<string>());
                cols.AddRange(columns.GetDefaultColumns() ?? new List<string>());
                cols.AddRange(columns.GetRequiredColumns() ?? new List<string>());

                return GetGridViewFields(cols.Distinct().ToList());
            }
            var DefaultColumns = CDefaultViewFields.GetDefaultViewFields(oContainer);
            foreach (var col in DefaultColumns)
            {
                col.ColumnDisplayName = _serverInstance.Captions.GetLabelByID(col.ColumnId);
                restrictedColumns.Add(col);
            }
            return restrictedColumns;
        }

        /// <summary>
        /// Gives the defaults with ColumnOrder 1 plus required columns with 0. With no config,
        /// GetGridViewFields(null) yields an empty collection, which is returned unchanged.
        /// </summary>
        public ObservableCollection<FilePickerAddRemoveColumnDialogViewModel.Column> GetDefaultColumns(IFilePickerContainer oCurrent)
        {
            var configGridColumns = GetContainerColumnConfigurations(oCurrent);
            var defaults = GetDefaultColumns((configGridColumns != null) ? configGridColumns.GetDefaultColumns() : null);
            return AddRequiredColumns(defaults, configGridColumns);
        }
    }
}
