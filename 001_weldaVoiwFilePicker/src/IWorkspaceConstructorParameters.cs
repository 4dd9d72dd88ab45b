/*
 * Inputs for building a workspace: REST agency, server, search text, keyword and search item.
 */
using weldaVo.IWInterfaces;
using weldaVo.iwFilePicker.SearchPanel;

namespace weldaVo.iwFilePicker
{
    public interface IWorkspaceConstructorParameters
    {
        IWRestAgency WRestAgency { get; set; }
        IWWeldaVoServer WWeldaVoServer { get; set; }
        string SearchText { get; set; }
        string SearchKeyword { get; set; }
        SearchItem SearchItem { get; set; }
    }
}
