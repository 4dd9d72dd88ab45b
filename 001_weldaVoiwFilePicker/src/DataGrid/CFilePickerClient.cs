/*
 * Represents one client in the picker. It wraps an IWClient and, when expanded, lists the
 * workspaces whose custom-tab field holds that client's ID. The custom-tab field name is read from
 * FilePickerConfiguration at construction. GetChildren builds the query from that name, adds the
 * selected filters, searches workspaces and appends CFilePickerWorkspace items to _listItems.
 * GetColumns offers only an image and a name column.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using weldaVo.Common.Properties;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.WObjectWrappers;
using weldaVo.iwFilePicker.DataService;
using weldaVo.iwFilePicker.SearchPanel;

namespace weldaVo.iwFilePicker.DataGrid
{
    public sealed class CFilePickerClient : CFilePickerContainer, IFilePickerClient
    {
        private readonly IWRestAgency _agency;
        private readonly IWWeldaVoServer _serverInstance;
        private readonly IWClient _oClient;
        private readonly string _customTable;

        public override string ImageKey { get; set; } = "imClient";

        public CFilePickerClient(IWRestAgency agency, IWWeldaVoServer serverInstance, IWObject oObject)
        {
            _agency = agency;
            _serverInstance = serverInstance;

            // The null check comes after the agency and server are stored. An object that is not
            // an IWClient passes it but leaves _oClient null, and WObject is then null too.
            if (oObject == null) throw new ArgumentNullException(nameof(oObject));

            if (oObject is IWClient oClient)
                _oClient = new WClientWrapper(oClient, serverInstance);

            WObject = _oClient;

            //do not use common _customTabField because the custom tab name is not a constant, it is the account property
            FilePickerConfiguration filePickerConfiguration = new FilePickerConfiguration();
            // Read once here; GetChildren uses it as the query key that links workspaces to this
            // client.
            _customTable = filePickerConfiguration.CustomTabMetadataField;
        }

        #region {IFilePickerFilterableItem}

        public override string Name
        {
            // Name and Description both return the client's description, and both setters discard
            // assigned values.
            get => _oClient.Description;
            set { }
        }

        public override string Description
        {
            get => _oClient.Description;
            set { }
        }
        #endregion

        #region { IFilePickerContainer }

        public override void GetChildren()
        {
            try
            {
                var clientId = _oClient.ID;
                //get the workspaces whose custom tab profile values with clientId as value
                var workspaceAgent = _agency.WorkspaceAgent;
                // The base query has one pair, custom-tab field name to client ID. A client with
                // ID "C100", for example, asks for workspaces whose custom-tab field is "C100".
                IWRestQuery restQuery = new WRestQuery
                {
                    { _customTable, clientId}
                };

                // if selections exist, include the selection queries as a part of web service query
                IWRestQuery query = FilterFunctions.AddSelectedFiltersToQuery(SelectedFilters, restQuery);

                // User query filters are derived from the base query, not from the query with the
                // selected filters added.
                UserQueryFilters = FilterFunctions.AddWRestQueryToUserQueryFilters(restQuery);

                // Limit caps the search, and the overflow flag from the agent is copied into
                // Overflow. A null result adds no items.
                IWObject[] objChildObjects = workspaceAgent.SearchWorkspaces(false, query, Limit, out var overflow);
                Overflow = overflow;
                if (objChildObjects == null)
                {
                    return;
                }

                // Items are appended to _listItems; this method does not clear the list first.
                foreach (IWObject oObject in objChildObjects)
                {
                    CFilePickerWorkspace oItem = new CFilePickerWorkspace(_serverInstance, oObject);

                    _listItems.Add(oItem);
                }
            }
            catch (Exception exception)
            {
                // Any exception, including one caused by a null _oClient, is written to the
                // console. Items already added before the error stay in the list.
                Console.WriteLine(exception);
            }
        }

        public override IFilePickerGridColumn[] GetColumns()

        {
   
            // A fixed pair of columns that does not use the grid column configuration used by
            // CFilePickerClients.
            List<IFilePickerGridColumn> columns = new List<IFilePickerGridColumn>
            {
                new CFilePickerGridColumn("ImageKey", "ImageKey",  DataGridColumnType.Image),
                new CFilePickerGridColumn(LocalizableResources.NATIVE_FILE_PICKER_NAMELABEL, "name",  DataGridColumnType.Text),
            };

            return columns.ToArray();
        }

        #endregion

        #region {Search}
        public SearchItem SearchItem { get; set; }
        #endregion
    }
}
