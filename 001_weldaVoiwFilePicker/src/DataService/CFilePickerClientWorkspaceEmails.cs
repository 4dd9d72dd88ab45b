/*
 * Email listing scoped to a client workspace, reusing all of the loading and filter translation in
 * CFilePickerEMails. The constructor adds two things: it replaces the set of filterable columns
 * with a wider list of sender, recipient, date, custom-field and classification properties, and it
 * reports IncludeEmailFilter as true. Because the base constructor runs first, the base default
 * filters are already in place when FilterableColumns is replaced.
 */
using System.Collections.Generic;
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.DataGrid;
using weldaVo.iwFilePicker.FilterMenu;
using weldaVo.iwFilePicker.SearchPanel;
using weldaVo.IWInterfaces;
using WSConvert = weldaVo.iwObjects.WSConvert;

namespace weldaVo.iwFilePicker.DataService
{
    public class CFilePickerClientWorkspaceEmails : CFilePickerEMails, IFilePickerSearch, IFilePickerBrowseEMails
    {
        /// <summary>
        /// Property names that may be offered as filters for this listing. Entries written more
        /// than once are stored once, since the collection initializer calls HashSet.Add, which
        /// ignores duplicates.
        /// </summary>
        readonly HashSet<string> _supportedFilterableColumns = new HashSet<string>
        {
            "received_date",
            "custom22",
            "sender",
            "recipient",
            "cc",
            "bcc",
            "custom14",
            "custom13",
            "sent_date",
            "custom21",
            "since_days",
            "edit_date",
            "edit_date_from",
            "edit_date_to",
            "exclude_emails",
            "email_only",
            "anywhere",
            "user",
            "author",
            "operator",
            "owner",
            "comments",
            "libraries",
            "custom1",
            "custom2",
            "custom3",
            "custom4",
            "custom5",
            "custom6",
            "custom7",
            "custom8",
            "custom9",
            "custom10",
            "custom11",
            "custom12",
            "custom13",
            "custom14",
            "custom15",
            "custom16",
            "custom17",
            "custom18",
            "custom19",
            "custom20",
            "custom21_from",
            "custom22_from",
            "custom23_from",
            "custom24_from",
            "custom21_to",
            "custom21",
            "custom22_to",
            "custom22",
            "custom23_to",
            "custom23",
            "custom24",
            "custom24_to",
            "custom21_relative",
            "custom22_relative",
            "custom23_relative",
            "custom24_relative",
            "custom25",
            "custom26",
            "custom27",
            "custom28",
            "custom29",
            "custom30",
            "name",
            "document_number",
            "document_version",
            "create_date",
            "create_date_from",
            "create_date_to",
            "sent_date",
            "received_date",
            "has_attachment",
            "subject",
            "last_user",
            "checked_out",
            "in_use_by",
            "in_use",
            "group_by_conversation",
            "class",
            "class_description",
            "subclass",
            "subclass_description"
        };

        /// <summary>
        /// The search item passed here decides in the base class whether emails are searched by
        /// server or fetched as recent emails.
        /// </summary>
        public CFilePickerClientWorkspaceEmails(IWWeldaVoServer serverInstance, SearchItem searchItem) : base(serverInstance, searchItem)
        {
            FilterableColumns = _supportedFilterableColumns;
        }

        /// <summary>
        /// Always true for this container type.
        /// </summary>
        public bool IncludeEmailFilter => true;
    }
}
