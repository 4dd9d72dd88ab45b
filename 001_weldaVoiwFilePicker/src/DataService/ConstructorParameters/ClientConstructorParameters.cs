/*
 * Property bag for IClientConstructorParameters that carries the server, a selected filter REST
 * query, a SearchItem and a Recent flag.
 */
using weldaVo.iwFilePicker.SearchPanel;
using weldaVo.IWInterfaces;

namespace weldaVo.iwFilePicker.DataService.ConstructorParameters
{
    public class ClientConstructorParameters : IClientConstructorParameters
    {
        public IWWeldaVoServer WeldaVoServer { get; set; }
        public IWRestQuery SelectedFilterRestQuery { get; set; }
        public SearchItem SearchItem { get; set; }
        public bool Recent { get; set; }
    }
}
