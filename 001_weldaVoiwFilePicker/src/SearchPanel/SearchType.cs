/*
 * Search types. Documents is 0 and the default, while None is 6.
 */
namespace weldaVo.iwFilePicker.SearchPanel
{
    public enum SearchType
    {
        Documents,
        Emails,
        Docs_And_Emails,
        Workspaces,
        Folders,
        Clients,
        None
    }
}
