/*
 * Client browsing that adds the search item to the client base class and sends two profile fields
 * to the "query" key.
 */
using weldaVo.iwFilePicker.DataGrid;
using System.Collections.Generic;
using weldaVo.iwFilePicker.SearchPanel;
using weldaVo.iwFilePicker.DataService.ConstructorParameters;

namespace weldaVo.iwFilePicker.DataService
{
    public class FilePickerBrowseClients : CFilePickerClients, IFilePickerBrowseClients
    {
        public FilePickerBrowseClients(ClientConstructorParameters clientConstructor)
            : base(clientConstructor)
        {
            this.SearchItem = clientConstructor.SearchItem;
        }

        public SearchItem SearchItem { get; }

        /// <summary>
        /// Both the profile name and custom1 map to the same "query" key, so either one feeds a
        /// single query term.
        /// </summary>
        public override Dictionary<string, string> AdvancedSearchKeyMapping => new Dictionary<string, string>
        {
            { "imProfileName", "query" },
            { "imProfileCustom1", "query" }
        };

    }
}
