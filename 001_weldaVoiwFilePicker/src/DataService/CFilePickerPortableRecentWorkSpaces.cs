/*
 * Builds the recent-workspaces list from the portable cache, converting each cached workspace into
 * a picker workspace bound to this server and cache.
 */
using System;
using weldaVo.iwFilePicker.DataGrid;
using iwPortable;
using weldaVo.IWInterfaces;
using System.Collections.Generic;

namespace weldaVo.iwFilePicker.DataService
{
    public class CFilePickerPortableRecentWorkSpaces : CFilePickerRecentWorkSpaces
    {
        private readonly IWWeldaVoServer _server;
        private readonly iwPortableCache _service;

        public CFilePickerPortableRecentWorkSpaces(IWWeldaVoServer server, iwPortableCache service) : base(server)
        {
            _server = server;
            _service = service ?? throw new ArgumentNullException(nameof(service));
        }
        /// <summary>
        ///     Gets the children.
        /// </summary>
        public override IFilePickerItem[] Children
        {
            get
            {

                List<IFilePickerItem> returnValue = new List<IFilePickerItem>();
                // The filters are a new iwWorkspaceFilters built with no arguments, so the
                // picker's selected filters are not read here. The cache is queried again on each
                // read of Children.
                List<iwPortableWorkspace> results = _service.getRecentMattersAsArrayFiltered(new iwWorkspaceFilters());

                foreach (iwPortableWorkspace workspace in results)
                {

                    IFilePickerWorkSpace newOneWorkSpace = CFilePickerWorkspace.Convert(_server, _service, workspace);
                    // The explicit cast throws InvalidCastException if a converted workspace does
                    // not implement IFilePickerItem.
                    returnValue.Add((IFilePickerItem)newOneWorkSpace);
                }

                return returnValue.ToArray();
            }
        }
    }
}
