/*
 * Lists recent workspaces from the local portable cache, filtered by the parsed search text and
 * the item's limit. The cache and each result are passed to the workspace converter with the
 * stored server instance.
 */
using weldaVo.IWInterfaces;
using weldaVo.iwFilePicker.DataGrid;
using System.Collections.Generic;
using System.Linq;
using iwPortable;
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.SearchPanel;

namespace weldaVo.iwFilePicker.DataService
{
    public class FilePickerPortableSearchWorkspaces : CFilePickerSearchWorkspaces
    {
        private readonly IWWeldaVoServer _server;

        public FilePickerPortableSearchWorkspaces(IWWeldaVoServer serverInstance, SearchItem searchItem) : base(serverInstance, searchItem)
        {
            this._server = serverInstance;
        }

        public override IFilePickerItem[] Children
        {
            get
            {
                List<IFilePickerItem> children = new List<IFilePickerItem>();
                var search = CFilePickerSearchParser.Parse(this.SearchItem.SearchText);
                // The limit is set after parsing, so it replaces any "limit" typed into the search
                // text.
                search["limit"] = this.SearchItem.Limit.ToString();
                var workspaces = iwPortableCache.GetInstance().getRecentMattersAsArrayFiltered(new iwWorkspaceFilters(search));
                // The cache instance is passed to the converter along with each workspace item.
                children.AddRange(workspaces.Select(item => CFilePickerWorkspace.Convert(this._server, iwPortableCache.GetInstance(), item)).Cast<IFilePickerItem>());
                return children.ToArray();
            }
        }
    }
}
