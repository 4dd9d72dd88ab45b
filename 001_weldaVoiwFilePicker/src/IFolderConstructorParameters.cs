/*
 * Inputs for building a folder: server, numeric folder type, recent flag, parent id, search item,
 * the REST query of selected filters, and the selected filter map.
 */
using weldaVo.IWInterfaces;
using weldaVo.iwFilePicker.SearchPanel;
using System.Collections.Generic;

namespace weldaVo.iwFilePicker
{
    public interface IFolderConstructorParameters
    {
        IWWeldaVoServer WeldaVoServer { get; set; }
        int FolderType { get; set; }
        bool Recent { get; set; }
        string ParentId { get; set; }
        SearchItem SearchItem { get; set; }
        IWRestQuery SelectedFilterRestQuery { get; set; }
        Dictionary<string, string[]> SelectedFilters { get; set; }
    }
}
