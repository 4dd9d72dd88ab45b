/*
 * Settable inputs for a client: a server, a selected filter REST query, a search panel item and a
 * Recent flag.
 */
namespace weldaVo.iwFilePicker
{
    using weldaVo.IWInterfaces;

    public interface IClientConstructorParameters
    {
        IWWeldaVoServer WeldaVoServer { get; set; }

        IWRestQuery SelectedFilterRestQuery { get; set; }

        SearchPanel.SearchItem SearchItem { get; set; }

        bool Recent { get; set; }
    }
}
