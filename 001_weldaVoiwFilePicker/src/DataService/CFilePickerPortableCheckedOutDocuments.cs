/*
 * Supplies checked-out documents from the portable cache instead of the REST document agent. It
 * does this by overriding only GetDocuments, so filtering and item population come from the base
 * documents container.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using weldaVo.IWInterfaces;
using iwPortable;
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.DataGrid;

namespace weldaVo.iwFilePicker.DataService
{
    public class CFilePickerPortableCheckedOutDocuments : CFilePickerCheckedoutDocuments
    {
        private readonly iwPortableCache _service;
        public CFilePickerPortableCheckedOutDocuments(IWWeldaVoServer serverInstance, iwPortableCache service) : base(serverInstance.RestAgency, serverInstance)
        {
            _service = service;
        }

        protected override IWDocument[] GetDocuments(string database, Dictionary<string, string[]> selectedFilters, List<string> profileFields)
        {
            var filters = new iwDocFilters(FilePickerDataServiceBase.ConvertToNameValueCollection(selectedFilters), null);

            // The filter dictionary is turned into iwDocFilters, the cache's recent documents are
            // converted one by one, and only those whose IsCheckedOut flag is set are kept. The
            // database argument is not used, and Overflow is not updated here.
            var temp = _service.getRecentDocumentsAsArray(filters).Select(portableDoc =>
                 CFilePickerDocument.Convert(_serverInstance, portableDoc)).Cast<IFilePickerItem>().Where(item =>
                   ((IWDocument)item.WObject).IsCheckedOut).Select(item =>
                  item.WObject as IWDocument).ToArray();

            return temp;
        }
    }
}
