/*
 * Lists email items for the picker, either from a server search when a SearchItem is present or
 * from the recent-emails call when it is not. GetChildren calls GetEmailObject, which builds a
 * query from the search text, merges it with the user's selected filters and applies scope
 * filters. It then calls the email agent and wraps each returned email that has an ID in a
 * CFilePickerEMail. GetEmailQueryString picks sender or recipient parsing, or subject and
 * document-number parsing, from the search text. TransformFilter rewrites generic filter types
 * into the email property names the server expects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.DataGrid;
using weldaVo.iwFilePicker.FilterMenu;
using weldaVo.iwFilePicker.SearchPanel;
using weldaVo.iwFilePicker.TabBar;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;

namespace weldaVo.iwFilePicker.DataService
{
    /// <summary>
    /// Represents a 'virtual' folder where recently filed emails are made available
    /// </summary>
    public class CFilePickerEMails : CFilePickerContainer, IFilePickerEMails
    {
        public override string ImageKey { get; set; } = "imRecentEMails";

        /// <summary>
        /// The item limit is taken from the search item only when one is given; otherwise the
        /// inherited Limit stays unchanged.
        /// </summary>
        public CFilePickerEMails(IWWeldaVoServer serverInstance, SearchItem searchItem = null)
        {
            ServerInstance = serverInstance;
            SearchItem = searchItem;
            if (SearchItem != null)
            {
                Limit = SearchItem.Limit;
            }

            DefaultFilters = FilterFunctions.GetEmailsDefaultFilters();
        }

        /// <summary>
        /// Name (for the user)
        /// </summary>
        public override string Name
        {
            // Falls back to the fixed English label when no captions are loaded; assignments are
            // ignored.
            get => ServerInstance.Captions?.GetLabelByID(IWEnumCaptionID.lblRecentEmails) ??
                   "Recently Filed Emails";
            set { }
        }

        protected IWWeldaVoServer ServerInstance { get; }

        public SearchItem SearchItem { get; protected set; }

        /// <summary>
        /// Sets item's children
        /// </summary>
        public override void GetChildren()
        {
            // Any error while loading is written to the console and swallowed, leaving whatever
            // items were added before the failure.
            try
            {
                GetEmailObject();
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// filterParameters combines the selected filters with the query-string values, while
        /// UserQueryFilters is built from the query-string values alone; both then get scope
        /// filters. The search branch records the overflow flag, and the recent branch drops it.
        /// </summary>
        public virtual void GetEmailObject()
        {
            var queryStringParameters = GetEmailQueryString();

            var filterParameters =
                FilterFunctions.ApplyScopeFilters(
                    FilterFunctions.MergeFilters(SelectedFilters, queryStringParameters), SearchItem, SelectedFilters);
            UserQueryFilters = FilterFunctions.ApplyScopeFilters(queryStringParameters, SearchItem, SelectedFilters);

            IWEmail[] iwEmails;
            if (SearchItem != null) 
            {
                // The target database is chosen from the selected filters and the search item.
                var serverId = FilterFunctions.GetDatabaseFromFilters(SelectedFilters,ServerInstance, SearchItem);
                var fieldProperties = GetEmailProfileFields();
                iwEmails = ServerInstance.RestAgency.EmailAgent.SearchEmails(serverId, filterParameters, Limit, fieldProperties, out var overflow);
                ResponseAsJson = ServerInstance.RestAgency.EmailAgent.ResponseAsJson;
                Overflow = overflow;
            }
            else
            {
                // Requests every email profile field except columns marked invalid, and always
                // includes "id".
                var fieldProperties = InvalidDocumentColumns.Count > 0  ? 
                    MasterProfileMapping.SEMailProfileMapping.Where(item => !InvalidDocumentColumns.Contains(item.Key)).Select(item => item.Key).ToList() :
                    MasterProfileMapping.SEMailProfileMapping.Select(item => item.Key).ToList();
                if (!fieldProperties.Contains("id"))
                    fieldProperties.Add("id");
                
                // Backend treats absence of 'group_by_conversation' = false as true. As a result, both the options will fetch email messages grouped by primary conversation id and not email messages as expected.
                filterParameters["group_by_conversation"] = false; 

                iwEmails = ServerInstance.RestAgency.EmailAgent.GetRecentEMails(filterParameters, Limit,
                    out var overflow, fieldProperties);
                ResponseAsJson = ServerInstance.RestAgency.EmailAgent.ResponseAsJson;
                // A null result from the recent-emails call leaves the list untouched.
                if (iwEmails == null) return;
            }

            // Items are appended to _listItems, and emails with a null ID are skipped.
            foreach (var e in iwEmails.Where(e => e.ID != null))
            {
                var item = new CFilePickerEMail(ServerInstance, e);
                _listItems.Add(item);
            }
        }

        /// <summary>
        /// Unlike the recent-emails branch, this list does not force "id" in.
        /// </summary>
        protected List<string> GetEmailProfileFields()
        {
            return MasterProfileMapping.SEMailProfileMapping.Where(item => !InvalidDocumentColumns.Contains(item.
                                 Key)).Select(item => item.Key).ToList();
        }

        /// <summary>
        /// Every query asks for emails only and includes subfolders; container_id is added only for
        /// searches whose source is a workspace.
        /// </summary>
        protected virtual Dictionary<string, object> GetEmailQueryString()
        {
            var filters = new Dictionary<string, object>
            {
                {"email_only", true},
                {"include_subtree", true}
            };

            // if this is a workspace search add it to the query string
            if (SearchItem != null && SearchItem.SearchItemsSource == TabBarSearchItemsSource.WorkSpace)
            {
                filters.Add("container_id", SearchItem.ContainerId);
            }

            return FilePickerContainerCommon.AddEmailSenderOrRecipient(SearchItem) ? AddSenderOrRecipientQueryString(SearchItem, filters) : AddSubjectToQueryString(SearchItem, filters);
        }

        /// <summary>
        /// The text must contain a colon, or Substring throws. It is split at the first colon:
        /// "from:alice" gives prefix "from" and value "alice", since the length is 10 - 4 - 1 = 5.
        /// "from" or "fr", in any case, sets sender; any other prefix sets recipient when the whole
        /// text contains "to", as in "to:bob", and otherwise adds nothing.
        /// </summary>
        private Dictionary<string, object> AddSenderOrRecipientQueryString(SearchItem searchItem, Dictionary<string, object> filters)
        {
            var searchString = searchItem.SearchText;

            var indexOfExpression = searchString.IndexOf(":");
            var selectExpression = searchString.Substring(0, indexOfExpression);
            var senderOrRecipient = searchString.Substring(indexOfExpression+1, searchString.Length - selectExpression.Length - 1);

            if (selectExpression.Equals("from", StringComparison.CurrentCultureIgnoreCase) ||
                selectExpression.Equals("fr", StringComparison.CurrentCultureIgnoreCase))
                filters.Add("sender", senderOrRecipient);
            else if (searchItem.SearchText.Contains("to"))
                filters.Add("recipient", senderOrRecipient);

            return filters;
        }

        /// <summary>
        /// Colon wins over hash: "re:budget" adds subject "budget", and "#1234" with no colon adds
        /// document_number "1234". If neither applies, no text filter is added.
        /// </summary>
        private Dictionary<string, object> AddSubjectToQueryString(SearchItem searchItem, Dictionary<string, object> filters)
        {
            if (AddEmailSubjectToQueryString(":"))
                filters.Add("subject", searchItem.SearchText.Substring(searchItem.SearchText.IndexOf(":") + 1));
            else if (AddEmailSubjectToQueryString("#"))
                filters.Add("document_number", searchItem.SearchText.Substring(searchItem.SearchText.IndexOf("#") + 1));

            return filters;
        }

        /// <summary>
        /// True only when the selector occurs and some text follows it, so "abc:" yields false.
        /// </summary>
        private bool AddEmailSubjectToQueryString(string selector)
        {
            return SearchItem != null && !string.IsNullOrEmpty(SearchItem.SearchText) &&
                     SearchItem.SearchText.IndexOf(selector) != -1 &&
                     !string.IsNullOrEmpty(SearchItem.SearchText.Substring(SearchItem.SearchText.IndexOf(selector) + 1));
        }

        /// <summary>
        /// Returns null when no column set can be created for this server.
        /// </summary>
        public override IFilePickerGridColumn[] GetColumns()
        {
            return CFilePickerGridColumns.CreateInstance(ServerInstance)?.GetColumns(this);
        }

        /// <summary>
        /// Submits the filter to the listing service in charge of populating the parent 'folder'
        /// </summary>
        public override IFilterProperty TransformFilter(IFilterProperty filter)
        {
            // Changes the given filter in place and returns it. Access-time filters map to
            // received_date, description to subject with the subject column title, and custom
            // 21–24 to their "_relative" properties. Other filter types pass through unchanged.
            switch (filter.FilterType)
            {
                case FilterType.imProfileEmailFrom:
                    filter.ControlCenterProperty = new []{"sender"};
                    filter.ColumnBasedFilterJsonValueId = "from";
                    break;
                case FilterType.imProfileEmailTo:
                    filter.ControlCenterProperty = new[] { "recipient" };
                    filter.ColumnBasedFilterJsonValueId = "to";
                    break;
                case FilterType.imProfileAccessTime:
                    filter.ControlCenterProperty = new[] { "received_date"};
                    break;
                case FilterType.ExtendedAccessTime:
                    filter.ControlCenterProperty = new[] { "received_date"};
                    break;
                case FilterType.imProfileDescription:
                    filter.ControlCenterProperty = new[] { "subject" };
                    filter.ColumnName = FilePickerConstants.SubjectTitle;
                    break;
                case FilterType.imProfileCustom21:
                    filter.ControlCenterProperty = new[] { "custom21_relative" };
                    break;
                case FilterType.imProfileCustom22:
                    filter.ControlCenterProperty = new[] { "custom22_relative" };
                    break;
                case FilterType.imProfileCustom23:
                    filter.ControlCenterProperty = new[] { "custom23_relative" };
                    break;
                case FilterType.imProfileCustom24:
                    filter.ControlCenterProperty = new[] { "custom24_relative" };
                    break;
            }

            return filter;
        }
    }
}
