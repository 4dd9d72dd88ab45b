/*
 * Combines the container, item, filter and advanced-search-filter contracts into a folder. It adds
 * an owner, an e-mail and workspace details. The view type, category flag, default security and
 * folder type are read-only.
 */
namespace weldaVo.iwFilePicker
{
    public interface IFilePickerFolder : IFilePickerContainer, IFilePickerItem, IFilePickerFilter, IFilePickerAdvancedSearchFilter
    {
        string Owner {
            get;
            set;
        }

        string EMail {
            get;
            set;
        }

        string WorkspaceId {
            get;
        }

        /// <summary>
        /// WorkspaceName is settable here but read-only on IFilePickerDocument, while WorkspaceId
        /// is read-only on both.
        /// </summary>
        string WorkspaceName {
            get;
            set;
        }

        string ViewType {
            get;
        }

        bool IsCategory {
            get;
        }

        string DefaultSecurity {
            get;
        }

        string FolderType {
            get;
        }
    }
}
