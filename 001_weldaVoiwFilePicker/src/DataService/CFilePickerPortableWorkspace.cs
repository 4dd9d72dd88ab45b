/*
 * Shows a workspace's documents from the portable cache. The constructor installs document-style
 * filter settings: supported columns, defaults, non-removable filters, special names and
 * exclusions. GetChildren turns the user's selected filters into document filters and asks the
 * cache for the workspace's contents by its ID. It then appends each result as a picker document.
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
    public class CFilePickerPortableWorkspace : CFilePickerWorkspace
    {
        private readonly iwPortableCache _service;
        private readonly IWObject _wObject;
        /// <summary>
        /// Filter names this view accepts. The constructor installs this set as FilterableColumns,
        /// so adding a name here makes that column filterable.
        /// </summary>
        protected HashSet<string> SupportedFilterableColumns = new HashSet<string>
            { "received_date_to", "recipient", "sender", "sent_date", "sent_date_from", "sent_date_to", "subject", "user", "anywhere", "comments", "email_only", "author", "checked_out",
                "create_date", "create_date_to", "create_date_from", "exclude_emails", "exclude_shortcuts", "has_attachment",
                "language", "libraries", "name", "personalized", "received_date", "received_date_from", "custom1", "custom10", "custom11", "custom12", "custom13", "custom14", "custom15", "custom16", "custom17",
                "custom18", "custom19", "custom2", "custom20", "custom21_from", "custom21_to", "custom21_relative", "custom22_from", "custom22_to", "custom22_relative", "custom23_to", "custom23_from",
                "custom23_relative", "custom24_to", "custom24_from", "custom24_relative", "custom25", "custom26", "custom27", "custom28", "custom29", "custom3", "custom30", "custom4", "custom5", "custom6",
                "custom7", "custom8", "custom9", "document_number", "document_version", "edit_date", "edit_date_from", "edit_date_to", "facets", "file_target", "in_use", "in_use_by", "last_user", "operator",
                "owner", "type", "scope"
            };

        /// <summary>
        /// The base constructor runs first. Each filter setting assigned below overwrites whatever
        /// value the base left, so the filters offered match document columns.
        /// </summary>
        public CFilePickerPortableWorkspace(IWWeldaVoServer server, iwPortableCache service, IWObject workspace) : base(server, workspace)
        {
            _service = service ?? throw new ArgumentNullException(nameof(service));
            // Not null-checked here, yet GetChildren reads its ID. A null workspace therefore
            // fails only when children are requested.
            _wObject = workspace;

            FilterableColumns = SupportedFilterableColumns;
            DefaultFilters = FilterFunctions.GetDocumentsDefaultFilters();
            NonRemovableFilters = FilterFunctions.GetDocumetnsNonRemovableFilters();
            FilterSpecialNames = FilterFunctions.GetDocumentsFilterSpecialName();
            ExcludedFilters = FilterFunctions.GetDocumentsExcludedFilters();
        }
        /// <summary>
        ///     Gets the children.
        /// </summary>
        public override void GetChildren()
        {
            // The cache is queried with the ID as returned by StripLeadingBang, not with the raw
            // server ID.
            string objectId = iwPortableDataModel.StripLeadingBang(_wObject.ID);
            iwDocFilters filters = new iwDocFilters(FilePickerDataServiceBase.ConvertToNameValueCollection(SelectedFilters));
            List<iwPortableDocument> docs = _service.getWorkspaceContentsAsArray(objectId, filters);

            // Results are appended, so items already in _listItems remain and calling twice lists
            // each document twice.
            _listItems.AddRange(docs.Select(portableDoc => CFilePickerDocument.Convert(_serverInstance, portableDoc)));
        }
    }
}
