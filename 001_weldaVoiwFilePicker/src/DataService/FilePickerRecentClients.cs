/*
 * Sets up a recent-clients quick link. The client parameters carry the server, the recent flag and
 * the selected-filter query, with no search item. The constructor then installs the recent-client
 * default and non-removable filters and limits filtering to the activity date column.
 */
using weldaVo.iwFilePicker.DataGrid;
using weldaVo.iwFilePicker.DataService.ConstructorParameters;
using weldaVo.IWInterfaces;
using weldaVo.iwFilePicker.Common;
using System.Collections.Generic;

namespace weldaVo.iwFilePicker.DataService
{
    class FilePickerRecentClients : CFilePickerClients, IFilePickerRecentClients
    {
        /// <summary>
        /// The only column users can filter on in this view.
        /// </summary>
        private readonly HashSet<string> SupportedFilterableColumns = new HashSet<string>
            { "activity_date" };

        public FilePickerRecentClients(IWRestAgency agency, IWWeldaVoServer serverInstance, bool bRecent, IWRestQuery wQuery)
          : base(new ClientConstructorParameters()
          {
              SelectedFilterRestQuery = wQuery,
              SearchItem = null,
              Recent = bRecent,
              WeldaVoServer = serverInstance
          })
        {
            IsAQuickLink = true;
            DefaultFilters = FilterFunctions.GetRecentClientDefaultFilters();
            NonRemovableFilters = FilterFunctions.GetRecentClientNonRemovableFilters();
            FilterableColumns = SupportedFilterableColumns;
        }
    }
}
