/*
 * Turns a container's kind into a starting set of columns for the add/remove column dialog.
 * GetDefaultViewFields picks one profile mapping by the container's interface type, and
 * GetAllowedFields turns each entry of that mapping into a Column. If anything throws, the caller
 * gets the empty collection created before the type checks.
 */
using weldaVo.IWInterfaces;
using weldaVo.iwFilePicker.AddRemoveColumn;
using weldaVo.iwObjects;
using System;
using System.Collections.ObjectModel;

namespace weldaVo.iwFilePicker.DataGrid
{
    public static class CDefaultViewFields
    {
        public static ObservableCollection<FilePickerAddRemoveColumnDialogViewModel.Column> GetDefaultViewFields(IFilePickerContainer oContainer)
        {
            var defaultFields = new ObservableCollection<FilePickerAddRemoveColumnDialogViewModel.Column>();

            try
            {
                // The first matching test wins. For example, a container implementing both
                // IFilePickerMyMatters and IFilePickerWorkSpace gets the workspace shortcut
                // mapping. Recent clients and any unmatched kind both get the custom mapping.
                if (oContainer is IFilePickerMyMatters)
                {
                    defaultFields = GetAllowedFields(MasterProfileMapping.SWorkspaceShortcutProfileMapping);
                }

                else if (oContainer is IFilePickerRecentWorkSpaces || oContainer is IFilePickerWorkSpace)
                {
                    defaultFields = GetAllowedFields(MasterProfileMapping.SWorkspaceProfileMapping);
                }

                else if (oContainer is IFilePickerRecentDocuments || oContainer is IFilePickerSearchDocuments)
                {
                    defaultFields = GetAllowedFields(MasterProfileMapping.SDocumentProfileMapping);
                }

                else if (oContainer is IFilePickerFolder || oContainer is IFilePickerRecentFolders)
                {
                    defaultFields = GetAllowedFields(MasterProfileMapping.SFolderProfileMapping);
                }

                else if (oContainer is IFilePickerRecentClients)
                {
                    defaultFields = GetAllowedFields(MasterProfileMapping.SCustomProfileMapping);
                }

                else if (oContainer is IFilePickerMyFavorites)
                {
                    defaultFields = GetAllowedFields(MasterProfileMapping.SDocumentShortcutProfileMapping);
                }

                else if (oContainer is IFilePickerRecentEMails)
                {
                    defaultFields = GetAllowedFields(MasterProfileMapping.SEMailProfileMapping);
                }

                else
                {
                    defaultFields = GetAllowedFields(MasterProfileMapping.SCustomProfileMapping);
                }
            }

            catch (Exception)
            {
                // ignored
            }

            return defaultFields;
        }

        
        /// <summary>
        /// Builds one Column per mapping entry, in the dictionary's enumeration order. The
        /// attribute ID becomes ColumnId, the field name becomes ColumnValue, and the header text
        /// comes from ColumnDisplayNameMapping.
        /// </summary>
        private static ObservableCollection<FilePickerAddRemoveColumnDialogViewModel.Column> GetAllowedFields(System.Collections.Generic.Dictionary<string,WSProfileAttributeID> mapFields)
        {
            var gridColumns = new ObservableCollection<FilePickerAddRemoveColumnDialogViewModel.Column>();
            
            foreach (var newField in mapFields)
            {
                gridColumns.Add(new FilePickerAddRemoveColumnDialogViewModel.Column() { ColumnId = newField.Value, ColumnValue = newField.Key, ColumnDisplayName = ColumnDisplayNameMapping.GetColumnHeader(newField.Key) });
            }

            return gridColumns;
        }

        /// <summary>
        /// Queries mapFields once for each attribute ID from imProfileDocNum through
        /// DOC_ATTR_WKLAST_ACCESSED. It returns nothing and leaves mapFields unchanged; Initialize
        /// calls it with the general mapping.
        /// </summary>
        public static void FindMissingFields(System.Collections.Generic.Dictionary<string, WSProfileAttributeID> mapFields)
        {
            
            for (WSProfileAttributeID wsField = WSProfileAttributeID.imProfileDocNum; wsField <= WSProfileAttributeID.DOC_ATTR_WKLAST_ACCESSED; wsField++)
            {
                mapFields.ContainsValue(wsField);
            }
        }
    }
}
