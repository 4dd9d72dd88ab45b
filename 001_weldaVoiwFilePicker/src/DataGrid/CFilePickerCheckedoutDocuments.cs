/*
 * Shows the documents the server reports as checked out, as a quick link built on the document
 * list. The constructor fixes its filter setup, and GetDocuments asks the document agent with only
 * the selected filters.
 */
using System.Collections.Generic;
using weldaVo.Common.Properties;
using weldaVo.IWInterfaces;
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.DataService;

namespace weldaVo.iwFilePicker.DataGrid
{
    public class CFilePickerCheckedoutDocuments : CFilePickerDocuments, IFilePickerCheckedOutDocuments
    {
        public override string ImageKey { get; set; } = "imCheckedoutDocs";

        public CFilePickerCheckedoutDocuments(IWRestAgency agency, IWWeldaVoServer serverInstance) : base(agency, serverInstance)
        {
            // Only "type" can be filtered. The defaults, special names and exclusions come from
            // FilterFunctions' checked-out sets.
            IsAQuickLink = true;
            FilterableColumns = new HashSet<string> { "type" };
            DefaultFilters = FilterFunctions.GetCheckedOutDocumentsDefaultFilters();
            FilterSpecialNames = FilterFunctions.GetCheckedOutDocumentFilterSpecialName();
            ExcludedFilters = FilterFunctions.GetCheckedOutDocumentExcludedFilters();
        }

        #region {IFilePickerFilterableItem}
        public override string Name
        {
            // Uses the server caption when captions exist, otherwise the local resource string;
            // the setter discards assigned values.
            get => _serverInstance.Captions?.GetLabelByID(IWEnumCaptionID.lblCheckouts) ?? LocalizableResources.IDS_SUB_FILTER_MYCHECKEDOUT;
            set { }
        }
        #endregion

        protected override IWDocument[] GetDocuments(string database,
            Dictionary<string, string[]> selectedFilters, List<string> profileFields)

        {
            // database and profileFields are not used; only the selected filters reach the server
            // call. The agent's latest JSON response is kept in ResponseAsJson.
            IWDocument[] documents = _agency.DocumentAgent.GetCheckedOutDocuments(selectedFilters);
            ResponseAsJson = _agency.DocumentAgent.ResponseAsJson;
            return documents;
        }

        public override List<Dictionary<string, object>> GetRawObjectFieldData()
        {
            return GetRawObjectFieldDataWithNoResult(null);
        }
    }
}
