/*
 * Loads documents into a file picker container. The constructor takes its filter tables from
 * FilterFunctions. GetChildren cleans the selected filters, resolves a database and a query,
 * fetches documents through the REST agency's document agent and wraps each document that has an
 * ID as a picker item. GetDocuments is virtual, so a subclass can swap the source and keep the
 * same filtering and population path. IncludeEmailFilter tells whether the attached search item
 * targets emails.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using weldaVo.IWInterfaces;
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.DataGrid;
using weldaVo.iwFilePicker.SearchPanel;

namespace weldaVo.iwFilePicker.DataService
{
    public class CFilePickerDocuments : CFilePickerContainer, IFilePickerDocuments
    {
        protected readonly IWRestAgency _agency;
        protected readonly IWWeldaVoServer _serverInstance;
        protected readonly SearchItem _searchItem;
        /// <summary>
        /// Filter keys this container accepts. The constructor hands this same set instance to
        /// FilterableColumns, so entries added to the set afterwards are visible there too.
        /// </summary>
        protected HashSet<string> documentFilterableColumns = new HashSet<string>() { "received_date_to", "recipient", "sender", "cc", "bcc", "sent_date", "sent_date_from", "sent_date_to", "subject", "user", "anywhere", "comments", "email_only", "author", "checked_out", "create_date", "create_date_to", "create_date_from", "exclude_emails", "exclude_shortcuts", "has_attachment", "language", "libraries", "name", "personalized", "received_date", "received_date_from", "custom1", "custom10", "custom11", "custom12", "custom13", "custom14", "custom15", "custom16", "custom17", "custom18", "custom19", "custom2", "custom20", "custom21_from", "custom21_to", "custom21_relative", "custom22_from", "custom22_to", "custom22_relative", "custom23_to", "custom23_from", "custom23_relative", "custom24_to", "custom24_from", "custom24_relative", "custom25", "custom26", "custom27", "custom28", "custom29", "custom3", "custom30", "custom4", "custom5", "custom6", "custom7", "custom8", "custom9", "document_number", "document_version", "edit_date", "edit_date_from", "edit_date_to", "facets", "file_target", "in_use", "in_use_by", "last_user", "operator", "owner", "type", "scope", "class", "class_description", "subclass", "subclass_description" };

        /// <summary>
        /// searchItem is optional; when it is null, IncludeEmailFilter is false.
        /// </summary>
        public CFilePickerDocuments(IWRestAgency agency, IWWeldaVoServer serverInstance, SearchItem searchItem = null)
        {
            _agency = agency;
            _serverInstance = serverInstance;
            _searchItem = searchItem;

            FilterableColumns = documentFilterableColumns;
            DefaultFilters = FilterFunctions.GetDocumentsDefaultFilters();
            NonRemovableFilters = FilterFunctions.GetDocumetnsNonRemovableFilters();
            FilterSpecialNames = FilterFunctions.GetDocumentsFilterSpecialName();
            ExcludedFilters = FilterFunctions.GetDocumentsExcludedFilters();
        }

        public override void GetChildren()
        {
            try
            {
                // A copy is built so that the "type" values can be cleaned without changing
                // SelectedFilters; other keys are copied unchanged. For example, type = {"",
                // "DOC", null} becomes {"DOC"}.
                Dictionary<string, string[]> selectedFilters = new Dictionary<string, string[]>();
                if (SelectedFilters != null)
                {
                    foreach (KeyValuePair<string, string[]> selectedFilter in SelectedFilters)
                    {
                        if (selectedFilter.Key.Trim() == "type")
                        {
                            // A null "type" value falls through and is copied as null under its
                            // original key.
                            if (selectedFilter.Value != null)
                            {
                                var whereClause = selectedFilter.Value.Where(item2 => !string.IsNullOrEmpty(item2));
                                var filteredValues = whereClause.ToList();
                                selectedFilters.Add("type", filteredValues.ToArray());
                                continue;
                            }
                        }
                        selectedFilters.Add(selectedFilter.Key, selectedFilter.Value);
                    }
                }
                // The database comes from the original SelectedFilters, while the query uses the
                // cleaned copy after values from the search item are merged in. profileFields is
                // passed as null, and the base GetDocuments does not read it.
                IWDocument[] wDocuments = GetDocuments(FilterFunctions.GetDatabaseFromFilters(SelectedFilters, _serverInstance, _searchItem),
                                                        FilterFunctions.UpdateSelectedFiltersFromSearchItem(selectedFilters, _searchItem),
                                                        null);
                // Items are appended to _listItems; nothing here clears the list first, and a null
                // result leaves it as it was.
                if(wDocuments != null){
                    PopulateFilePickerItems(wDocuments);
                }
            }
            catch (Exception ex)
            {
                // Any failure in filtering, fetching or wrapping is logged and swallowed, so the
                // caller sees only the items added before the failure.
                weldaVo.Utilities.Log.PublishException(weldaVo.Utilities.ExceptionType.Unknown, ex, string.Empty);
            }
        }

        public override IFilePickerGridColumn[] GetColumns()
        {
            // If the column factory returns null, this method returns null instead of throwing.
            return CFilePickerGridColumns.CreateInstance(_serverInstance)?.GetColumns(this);
        }

        protected virtual IWDocument[] GetDocuments(string database, Dictionary<string, string[]> selectedFilters, List<string> profileFields)
        {
            // Overflow is overwritten on every fetch with the agent's out flag.
            IWDocument[] documents = _agency.DocumentAgent.GetDocuments(database, FilterFunctions.GetFilterQuery(selectedFilters), out bool overflow);
            Overflow = overflow;
            return documents;
        }

        protected void PopulateFilePickerItems(IEnumerable<IWDocument> wDocuments)
        {
            if (wDocuments == null)
                return;

            foreach (IWDocument wDocument in wDocuments)
            {
                // Documents with a null or empty ID are dropped and never become picker items.
                if (!string.IsNullOrEmpty(wDocument.ID))
                {
                    _listItems.Add(new CFilePickerDocument(_serverInstance, wDocument));
                }
            }
        }

        /// <summary>
        /// Recomputed on every read from the current search item.
        /// </summary>
        public bool IncludeEmailFilter => AddEmailFilter();

        private bool AddEmailFilter()
        {
            if(_searchItem != null)
            {
                // The selected type is stored as object. Only a SearchType of Emails or
                // Docs_And_Emails gives true; null or any other type of value gives false.
                object searchForType = _searchItem.SearchTabSelectedSearchType;
                if (searchForType is SearchType)
                {
                    SearchType searchTab = (SearchType)searchForType;

                    if (searchTab == SearchType.Emails || searchTab == SearchType.Docs_And_Emails)
                        return true;
                }
            }
            return false;
        }
    }
}
