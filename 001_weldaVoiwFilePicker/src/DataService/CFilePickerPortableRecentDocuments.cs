/*
 * Fills the recent-documents list from the portable cache instead of the server. The selected
 * filters are converted into document filters, the cache returns the matching recent documents,
 * and each one is converted into a picker document tied to the server.
 */
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.DataGrid;
using weldaVo.IWInterfaces;
using iwPortable;
using System;
using System.Collections.Generic;
using System.Linq;

namespace weldaVo.iwFilePicker.DataService
{
    public class CFilePickerPortableRecentDocuments : CFilePickerRecentDocuments
    {
        private readonly iwPortableCache _service;

        public CFilePickerPortableRecentDocuments(IWWeldaVoServer server, iwPortableCache service) : base(server.RestAgency, server)
        {
            _service = service ?? throw new ArgumentNullException(nameof(service));
        }

        public override void GetChildren()
        {
            var filters = new iwDocFilters(FilePickerDataServiceBase.ConvertToNameValueCollection(SelectedFilters));
            List<iwPortableDocument> docs = _service.getRecentDocumentsAsArray(filters);
            // Appends to the existing list rather than replacing it, so items already present
            // stay.
            _listItems.AddRange(docs.Select(portableDoc => CFilePickerDocument.Convert(_serverInstance, portableDoc)));
        }
    }
}
