/*
 * Sets up an email search on top of the document search. It limits filterable columns to those
 * listed here, such as sender, recipient, cc, bcc and sent or received dates. It applies the
 * default email search filters and takes raw field data from the base class's no-result variant.
 * IncludeEmailFilter always reports true.
 */
using weldaVo.IWInterfaces;
using weldaVo.iwFilePicker.DataGrid;
using weldaVo.iwFilePicker.SearchPanel;
using System.Collections.Generic;
using weldaVo.iwFilePicker.Common;

namespace weldaVo.iwFilePicker.DataService
{
    public class FilePickerSearchEMails : CFilePickerSearchDocuments, IFilePickerBrowseEMails
    {
        /// <summary>
        /// Columns accepted for filtering email results, including conversation grouping and scope.
        /// The set is assigned to FilterableColumns in the constructor.
        /// </summary>
        private readonly HashSet<string> SupportedFilterableColumns = new HashSet<string>
        {
            "from", "to", "recipient", "sender", "cc", "bcc",
            "class", "subclass", "since_days", "edit_date", "edit_date_from", "edit_date_to", "exclude_emails",
            "anywhere", "user", "author", "operator", "owner", "comments", "libraries", "custom1", "custom2", "custom3",
            "custom4", "custom5", "custom6", "custom7", "custom8", "custom9", "custom10", "custom11", "custom12", "custom13",
            "custom14", "custom15", "custom16", "custom17", "custom18", "custom19", "custom20", "custom21", "custom22", "custom23",
            "custom24", "custom21_from", "custom22_from", "custom23_from", "custom24_from", "custom21_to", "custom22_to",
            "custom23_to", "custom24_to", "custom21_relative", "custom22_relative", "custom23_relative", "custom24_relative",
            "custom25", "custom26", "custom27", "custom28", "custom29", "custom30", "document_number", "document_version",
            "create_date", "create_date_from", "create_date_to", "sent_date", "received_date", "has_attachment",
            "last_user", "checked_out", "in_use_by", "in_use", "group_by_conversation","scope"
        };

        /// <summary>
        /// The search item is optional and is passed unchanged to the document search base class,
        /// even when null.
        /// </summary>
        public FilePickerSearchEMails(IWRestAgency agency, IWWeldaVoServer serverInstance, SearchItem searchItem = null)
            : base(agency, serverInstance,searchItem)
        {
            FilterableColumns = SupportedFilterableColumns;
            // Defaults are replaced on every construction with the email search default filter
            // set.
            DefaultFilters = FilterFunctions.GetSearchEmailsDefaultFilters();
        }

        /// <summary>
        /// Returns field data from the base class's no-result method rather than its default data.
        /// </summary>
        public override List<Dictionary<string, object>> GetRawObjectFieldData()
        {
            return base.GetRawObjectFieldDataWithNoResult();
        }

        public bool IncludeEmailFilter => true;
    }
}
