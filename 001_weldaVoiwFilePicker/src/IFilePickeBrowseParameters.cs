/*
 * Settable inputs for a browse call: server, integer folder type, Recent flag, parent id, selected
 * filter REST query, and a dictionary from a string key to an array of string values.
 */
namespace weldaVo.iwFilePicker
{
    using System.Collections.Generic;
    using weldaVo.IWInterfaces;

    public interface IFilePickeBrowseParameters
    {
        IWWeldaVoServer ServerInstance { get; set; }

        int FolderType { get; set; }

        bool Recent { get; set; }

        string ParentId { get; set; }

        IWRestQuery SelectedFilterRestQuery { get; set; }

        Dictionary<string, string[]> SelectedFilters { get; set; }
    }
}
