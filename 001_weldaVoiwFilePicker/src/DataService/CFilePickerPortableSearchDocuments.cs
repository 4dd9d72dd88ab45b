/*
 * Lists document search results from the local portable cache. The search text is parsed into
 * key/value criteria, the item's limit and any selected "type" filter are added, and the result is
 * wrapped in an iwDocFilters object. With no container id the whole cache is searched; otherwise
 * only that container's contents are listed. Each cached document is converted to a picker item
 * bound to the server instance.
 */
using weldaVo.IWInterfaces;
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.DataGrid;
using weldaVo.iwFilePicker.SearchPanel;
using iwPortable;
using System.Collections.Generic;
using System.Linq;

namespace weldaVo.iwFilePicker.DataService
{
    public class CFilePickerPortableSearchDocuments : CFilePickerSearchDocuments
    {
        public CFilePickerPortableSearchDocuments(IWRestAgency agency, IWWeldaVoServer serverInstance, SearchItem searchItem) : base(agency, serverInstance, searchItem) { }

        public override IFilePickerItem[] Children
        {
            get
            {
                List<IFilePickerItem> children = new List<IFilePickerItem>();
                var search = CFilePickerSearchParser.Parse(this.SearchItem.SearchText);
                // The limit is written after parsing, so it replaces any "limit" key typed into
                // the search text.
                search["limit"] = this.SearchItem.Limit.ToString();
                
                iwDocFilters filters;

                // Only the "type" entry is copied from the selected filters; all other selected
                // filters stay out of the cache query.
                if (this.SelectedFilters.ContainsKey("type"))
                {
                    var filterParams = FilePickerDataServiceBase.ConvertToNameValueCollection(this.SelectedFilters);
                    search["type"] = filterParams["type"];
                }

                filters = new iwDocFilters(search, null);

                // A null or empty container id means a search across the cache. A non-empty id
                // keeps the same filters but limits the results to that workspace's contents.
                if (string.IsNullOrEmpty(this.SearchItem.ContainerId))
                {
                    List<iwPortableDocument> portableDocuments = iwPortableCache.GetInstance().searchDocuments(filters);
                    children.AddRange(portableDocuments.Select(portableDoc => CFilePickerDocument.Convert(this._serverInstance, portableDoc)).Cast<IFilePickerItem>());
                }
                else
                {
                    List<iwPortableDocument> getDocContents = iwPortableCache.GetInstance().getWorkspaceContentsAsArray(this.SearchItem.ContainerId, filters);
                    children.AddRange(getDocContents.Select(portableDoc => CFilePickerDocument.Convert(this._serverInstance, portableDoc)));
                }

                return children.ToArray();
            }
        }
    }
}
