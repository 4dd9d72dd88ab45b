/*
 * Describes one search: its type, the raw text typed, and result, container and criteria data used
 * elsewhere in the picker. The constructor fills a fixed table of keyword prefixes for each search
 * type. Each read of SearchText uses that table, through GenerateSearchText, ResultSearchText and
 * the clean-up helpers, to turn the raw text into a query led by a keyword. DisplaySearchText
 * reads SearchText and swaps the keyword for its localized form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using weldaVo.IWInterfaces;
using weldaVo.Common.Properties;
using weldaVo.iwFilePicker.ToolBar.Models;
using weldaVo.iwFilePicker.TabBar;
using weldaVo.iwFilePicker.ToolBar;
using weldaVo.iwFilePicker.Common;

namespace weldaVo.iwFilePicker.SearchPanel
{
    public class SearchItem
    {
        #region Constants
        /// <summary>
        /// Keywords are matched ignoring case at the start of the text; each one's last character
        /// (':', '@' or '#') is also the separator that CleanSearchTextWithKeyWord splits on.
        /// </summary>
        private const string keyWordTitle = "title:";
        private const string labelTitle = "Title";
        private const string keyWordKeyword = "keyword:";
        private const string labelKeyword = "Keyword";
        private const string atKeyword = "@";
        private const string poundKeyword = "#";

        private const string keyWordSubject = "subject:";
        private const string labelSubject = "Subject";
        private const string keyWordFrom = "fr:";
        private const string labelFrom = "From";
        private const string keyWordTo = "to:";
        private const string labelTo = "To";
        private const string keyWordDescription = "description:";
        private const string labelDescription = "Description";

        #endregion

        #region Properties
        /// <summary>
        /// Keyword table filled by GenerateSearchTypeKeyWordData; record order matters because
        /// every lookup loop takes the first match.
        /// </summary>
        private List<IFilePickerToolBarSearchTypeKeyWordModel> _searchTypeKeyWordData = new List<IFilePickerToolBarSearchTypeKeyWordModel>();
        private string _searchText = "";

        public int Limit { get; set; } = 500;
        public string[] Languages { get; set; } = Array.Empty<string>();
        /// <summary>
        /// Kept boxed in SearchTabSelectedSearchType, so both properties show one value; if that
        /// property is null or holds another type, this getter throws on unboxing, and so does
        /// reading SearchText.
        /// </summary>
        public SearchType SearchType 
        { 
            get => (SearchType)SearchTabSelectedSearchType;
            set => SearchTabSelectedSearchType = value;
        }

        /// <summary>
        /// Generate the search text with search type keyword.
        /// </summary>
        public string SearchText 
        {
            // Recomputed from the stored raw text on every read, so changing SearchType later
            // changes the result; the setter stores the text unchanged.
            get => GenerateSearchText(this.SearchType, _searchText);
            set => _searchText = value; 
        }

        /// <summary>
        /// Saveto database.
        /// </summary>
        public string SelectedContainerDatabase { get; set; }

        /// <summary>
        /// Get the container id on saveto workspace page.
        /// </summary>
        public string ContainerId { get; set; }

        /// <summary>
        /// Get the current page container name.
        /// </summary>
        public string ContainerName { get; set; }

        /// <summary>
        /// Search result.
        /// </summary>
        public TabBarSearchItemsSource SearchItemsSource { get; set; }

        /// <summary>
        /// Is save the type filters to local file.
        /// </summary>
        public bool IsSaveTypeFilters { get; set; }

        /// <summary>
        /// Save to workspace selected container WSTypes
        /// </summary>
        public WSTypes ContainerWSTypes { get; set; }

        /// <summary>
        /// Search tab selected search type
        /// </summary>
        public object SearchTabSelectedSearchType { get; set; }
        /// <summary>
        /// Tree search event id
        /// </summary>
        public string SearchEventId { get; set; }
        /// <summary>
        /// Tree search elapsed time
        /// </summary>
        public double SearchElapsedTime { get; set; }
        /// <summary>
        /// Advanced search criteria.
        /// </summary>
        public Dictionary<string, object> AdvancedSearchCriteria { get; internal set; }

        /// <summary>
        /// Search list tab item header title display text.
        /// </summary>
        public string SearchTabDisplayText { get; set; }

        public List<ISearchTerm> AdvancedSearchCriterias
        {
            get;
            set;
        }

        /// <summary>
        /// Get the display search text.
        /// </summary>
        public string DisplaySearchText => GenerateLocalizedSearchText();
        #endregion

        #region Class Constructor
        /// <summary>
        /// The keyword table is built first because SearchText, which is only stored here, needs it
        /// whenever it is read.
        /// </summary>
        public SearchItem(SearchType searchType, string searchText = "")
        {
            GenerateSearchTypeKeyWordData();
            SearchType = searchType;
            SearchText = searchText;
        }
        #endregion
        #region Search Type Keyword Data
        /// <summary>
        /// Generate search type keyword data
        /// </summary>
        private void GenerateSearchTypeKeyWordData()
        {
            if (_searchTypeKeyWordData == null)
            {
                _searchTypeKeyWordData = new List<IFilePickerToolBarSearchTypeKeyWordModel>();
            }

            // Cleared first so that a second call rebuilds the table instead of doubling it. Each
            // search type added gets exactly one IsDefault record, which
            // GetSearchTypeKeyWordDefaultData requires.
            _searchTypeKeyWordData.Clear();

            //The Documents search type
            _searchTypeKeyWordData.Add(new FilePickerToolBarSearchTypeKeyWordModel
            {
                SearchType = SearchType.Documents,
                KeyWord = keyWordTitle,
                Label = labelTitle,
                IsDefault = true,
                KeyWordLocalized = LocalizableResources.NFP_SEARCH_KEYWORD_TITLE
            });
            _searchTypeKeyWordData.Add(new FilePickerToolBarSearchTypeKeyWordModel
            {
                SearchType = SearchType.Documents,
                KeyWord = keyWordKeyword,
                Label = labelKeyword,
                KeyWordLocalized = LocalizableResources.NFP_SEARCH_KEYWORD_KEYWORD
            });
            // For '@' and '#' the localized keyword is the same symbol, so
            // GenerateLocalizedSearchText leaves them as typed.
            _searchTypeKeyWordData.Add(new FilePickerToolBarSearchTypeKeyWordModel
            {
                SearchType = SearchType.Documents,
                KeyWord = atKeyword,
                Label = "@Author/Operator",
                KeyWordLocalized = atKeyword
            });
            _searchTypeKeyWordData.Add(new FilePickerToolBarSearchTypeKeyWordModel
            {
                SearchType = SearchType.Documents,
                KeyWord = poundKeyword,
                Label = "# Number",
                KeyWordLocalized = poundKeyword
            });
            //The Emails search type
            _searchTypeKeyWordData.Add(new FilePickerToolBarSearchTypeKeyWordModel
            {
                SearchType = SearchType.Emails,
                KeyWord = keyWordSubject,
                Label = labelSubject,
                IsDefault = true,
                KeyWordLocalized = LocalizableResources.NFP_SEARCH_KEYWORD_SUBJECT
            });
            _searchTypeKeyWordData.Add(new FilePickerToolBarSearchTypeKeyWordModel
            {
                SearchType = SearchType.Emails,
                KeyWord = keyWordKeyword,
                Label = labelKeyword,
                KeyWordLocalized = LocalizableResources.NFP_SEARCH_KEYWORD_KEYWORD
            });
            _searchTypeKeyWordData.Add(new FilePickerToolBarSearchTypeKeyWordModel
            {
                SearchType = SearchType.Emails,
                KeyWord = keyWordFrom,
                Label = labelFrom,
                KeyWordLocalized = LocalizableResources.NFP_SEARCH_KEYWORD_FR
            });
            _searchTypeKeyWordData.Add(new FilePickerToolBarSearchTypeKeyWordModel
            {
                SearchType = SearchType.Emails,
                KeyWord = keyWordTo,
                Label = labelTo,
                KeyWordLocalized = LocalizableResources.NFP_SEARCH_KEYWORD_TO
            });
            _searchTypeKeyWordData.Add(new FilePickerToolBarSearchTypeKeyWordModel
            {
                SearchType = SearchType.Emails,
                KeyWord = poundKeyword,
                Label = "# Number",
                KeyWordLocalized = poundKeyword
            });
            // Docs and Emails search type
            _searchTypeKeyWordData.Add(new FilePickerToolBarSearchTypeKeyWordModel
            {
                SearchType = SearchType.Docs_And_Emails,
                KeyWord = keyWordTitle,
                Label = "Title/Subject",
                IsDefault = true,
                KeyWordLocalized = LocalizableResources.NFP_SEARCH_KEYWORD_TITLE
            });
            _searchTypeKeyWordData.Add(new FilePickerToolBarSearchTypeKeyWordModel
            {
                SearchType = SearchType.Docs_And_Emails,
                KeyWord = keyWordKeyword,
                Label = labelKeyword,
                KeyWordLocalized = LocalizableResources.NFP_SEARCH_KEYWORD_KEYWORD
            });
            _searchTypeKeyWordData.Add(new FilePickerToolBarSearchTypeKeyWordModel
            {
                SearchType = SearchType.Docs_And_Emails,
                KeyWord = atKeyword,
                Label = "@Author/Operator/Filed By",
                KeyWordLocalized = atKeyword
            });
            _searchTypeKeyWordData.Add(new FilePickerToolBarSearchTypeKeyWordModel
            {
                SearchType = SearchType.Docs_And_Emails,
                KeyWord = poundKeyword,
                Label = "# Number",
                KeyWordLocalized = poundKeyword
            });

            //Folders search type
            _searchTypeKeyWordData.Add(new FilePickerToolBarSearchTypeKeyWordModel
            {
                SearchType = SearchType.Folders,
                KeyWord = "",
                Label = "Folder Name",
                IsDefault = true,
                KeyWordLocalized = ""
            });

            //The Workspaces search type
            _searchTypeKeyWordData.Add(new FilePickerToolBarSearchTypeKeyWordModel
            {
                SearchType = SearchType.Workspaces,
                KeyWord = keyWordTitle,
                Label = labelTitle,
                IsDefault = true,
                KeyWordLocalized = LocalizableResources.NFP_SEARCH_KEYWORD_TITLE
            });
            _searchTypeKeyWordData.Add(new FilePickerToolBarSearchTypeKeyWordModel
            {
                SearchType = SearchType.Workspaces,
                KeyWord = keyWordKeyword,
                Label = labelKeyword,
                KeyWordLocalized = LocalizableResources.NFP_SEARCH_KEYWORD_KEYWORD
            });
            _searchTypeKeyWordData.Add(new FilePickerToolBarSearchTypeKeyWordModel
            {
                SearchType = SearchType.Workspaces,
                KeyWord = keyWordDescription,
                Label = labelDescription,
                KeyWordLocalized = LocalizableResources.NFP_SEARCH_KEYWORD_DESCRIPTION
            });
            _searchTypeKeyWordData.Add(new FilePickerToolBarSearchTypeKeyWordModel
            {
                SearchType = SearchType.Workspaces,
                KeyWord = atKeyword,
                Label = "@Owner",
                KeyWordLocalized = atKeyword
            });

            // Clients text is returned unchanged by GenerateSearchText, so this empty-keyword
            // record is seen only by the lookup methods.
            _searchTypeKeyWordData.Add(new FilePickerToolBarSearchTypeKeyWordModel
            {
                SearchType = SearchType.Clients,
                KeyWord = "",
                Label = labelDescription,
                IsDefault = true,
                KeyWordLocalized = ""
            });
        }
        /// <summary>
        /// Generate search text with search type keyword.
        /// </summary>
        /// <returns>SearchText.</returns>
        public string GenerateSearchText(SearchType searchType, string searchText)
        {
            // Text for which IsEmailSearchKeyWord returns true skips the default-keyword path and
            // goes to the prefix clean-up below, which never adds a keyword.
            if (!FilePickerViewModelCommon.IsEmailSearchKeyWord(searchText, searchType))
            {
                if (searchType == SearchType.Documents
                    || searchType == SearchType.Emails
                    || searchType == SearchType.Docs_And_Emails
                    || searchType == SearchType.Workspaces)
                {
                    // For these four types the result always leads with a keyword; e.g. Documents
                    // with "report" becomes "title:report".
                    return ResultSearchText(searchType, searchText).Trim();
                }
            }

            // Clients text comes back as typed, not even trimmed. Every other case, including
            // Folders, only has a matching leading keyword tidied.
            if (searchType == SearchType.Clients)
            {
                return searchText;
            }
            else
            {
                return CleanSearchEmailTextWithKeyWord(searchText, GetSearchTypeKeyWordData(searchType));
            }
        }
        /// <summary>
        /// Get the search type keyword data.
        /// </summary>
        /// <param name="searchType">Search type.</param>
        /// <returns>The list of FilePickerToolBarSearchTypeKeyWordModel.</returns>
        public List<IFilePickerToolBarSearchTypeKeyWordModel> GetSearchTypeKeyWordData(SearchType searchType)
        {
            // Keeps table order, which the first-match loops rely on; an unknown type gives an
            // empty list rather than null.
            return _searchTypeKeyWordData.Where(a => a.SearchType == searchType).ToList();
        }
        /// <summary>
        /// Get the file picker tool bar search type keyword default data.
        /// </summary>
        /// <param name="searchType">Search type.</param>
        /// <returns><IFilePickerToolBarSearchTypeKeyWordModel/returns>
        public IFilePickerToolBarSearchTypeKeyWordModel GetSearchTypeKeyWordDefaultData(SearchType searchType)
        {
            List<IFilePickerToolBarSearchTypeKeyWordModel> list = null;
            list = _searchTypeKeyWordData.Where(a => a.SearchType == searchType && a.IsDefault).ToList();
            // Returns null unless exactly one default exists; the table has one default for each
            // type it lists, so null means the type has no records.
            if (list.Count <= 0 || list.Count > 1)
            {
                return null;
            }

            return list[0];
        }
        #endregion

        #region Private Method
        /// <summary>
        /// Result search text.
        /// </summary>
        /// <param name="searchType">Search type.</param>
        /// <param name="searchText">Search text.</param>
        /// <returns>The generated search text.</returns>
        private string ResultSearchText(SearchType searchType, string searchText)
        {
            IFilePickerToolBarSearchTypeKeyWordModel defaultSearchTypeKeyWord = null;
            var searchTypeRecords = GetSearchTypeKeyWordData(searchType);
            if (searchTypeRecords == null || searchTypeRecords.Count <= 0)
            {
                return searchText;
            }

            // Empty text gets just the default keyword, e.g. Documents gives "title:"; null text
            // gives the same, since string concatenation treats null as empty.
            if (string.IsNullOrEmpty(searchText))
            {
                defaultSearchTypeKeyWord = GetSearchTypeKeyWordDefaultData(searchType);
                if (defaultSearchTypeKeyWord != null)
                {
                    return defaultSearchTypeKeyWord.KeyWord + searchText;
                }
                return searchText;
            }

            // The first record of this type whose keyword starts the raw text, ignoring case,
            // decides the clean-up; e.g. Emails with "Fr: bob" matches "fr:" and gives "Fr:bob",
            // keeping the user's casing.
            foreach (var record in searchTypeRecords)
            {
                var text = searchText;
                if (record.KeyWord.Length > 0 && record.KeyWord.Length <= text.Length && text.Substring(0, record.KeyWord.Length).ToUpper() == record.KeyWord.ToUpper())
                {
                    return CleanSearchTextWithKeyWord(searchText, record.KeyWord);
                }
            }

            // No keyword of this type leads the text, so a leading keyword of any type is removed
            // before the default is added: Documents with "subject: x" gives " x", then "title:x".
            var clearKeyWordsSearchText = ClearKeyWordsSearchText(searchText.Trim());
            defaultSearchTypeKeyWord = GetSearchTypeKeyWordDefaultData(searchType);
            if (defaultSearchTypeKeyWord != null)
            {
                return defaultSearchTypeKeyWord.KeyWord + clearKeyWordsSearchText.Trim();
            }

            // Reached only when the type has records but no single default.
            return searchText.Trim();
        }
        /// <summary>
        /// Clean search text with key word (for emails search type).
        /// </summary>
        /// <param name="searchText">Search text.</param>
        /// <param name="searchTypeRecords">Search type key word records.</param>
        /// <returns>The cleaned search text.</returns>
        private static string CleanSearchEmailTextWithKeyWord(string searchText, List<IFilePickerToolBarSearchTypeKeyWordModel> searchTypeRecords)
        {
            // Null or empty text is returned as it is, and so is text for a type with no records.
            if (string.IsNullOrEmpty(searchText) || searchTypeRecords == null || searchTypeRecords.Count < 1)
            {
                return searchText;
            }

            for (int i = 0; i < searchTypeRecords.Count; i++)
            {
                var record = searchTypeRecords[i];
                var text = searchText;
                if (record.KeyWord.Length > 0 && record.KeyWord.Length <= text.Length && text.Substring(0, record.KeyWord.Length).ToUpper() == record.KeyWord.ToUpper())
                {
                    return CleanSearchTextWithKeyWord(searchText, record.KeyWord);
                }
            }
            // With no matching keyword, as with any Folders text since its only keyword is empty,
            // the text is just trimmed.
            return searchText.Trim();
        }
        /// <summary>
        /// Clean search text with key word
        /// </summary>
        /// <param name="searchText">Search text.</param>
        /// <param name="keyWord">Search key word</param>
        /// <returns></returns>
        private static string CleanSearchTextWithKeyWord(string searchText, string keyWord)
        {
            List<char> chars = new List<char> { ':', '#', '@' };
            // A keyword that ends in none of these characters only gets the text trimmed; every
            // keyword in the table ends in one of them.
            if (string.IsNullOrEmpty(keyWord) || !chars.Contains(keyWord[keyWord.Length - 1]))
            {
                return searchText.Trim();
            }

            var splitChar = keyWord[keyWord.Length - 1];
            // The text is split at the first separator only, and each piece is trimmed. "# 123"
            // gives "#123", and "fr: a:b" gives "fr:a:b", so later separators are kept.
            var stringArray = searchText.Split(new[] { splitChar }, 2);
            if (stringArray.Length == 0)
            {
                return searchText.Trim();
            }

            var result = string.Empty;
            // The first piece is trimmed and gets the separator appended, then the trimmed second
            // piece follows; "#123" splits into "" and "123" and still yields "#" then "#123".
            foreach (var str in stringArray)
            {
                if (string.IsNullOrEmpty(result))
                {
                    result = string.Format("{0}{1}", str.Trim(), splitChar);
                }
                else
                {
                    result = result + str.Trim();
                }
            }

            return result;
        }

        /// <summary>
        /// Clear key words search text
        /// </summary>
        /// <param name="searchText">Search text.</param>
        /// <returns>The search text without search key word.</returns>
        private string ClearKeyWordsSearchText(string searchText)
        {
            // Searches the whole table, not just the current type, and stops at the first keyword
            // that starts the text.
            foreach (var record in _searchTypeKeyWordData)
            {
                var text = searchText;
                if (record.KeyWord.Length > 0 && record.KeyWord.Length <= text.Length && text.Substring(0, record.KeyWord.Length).ToUpper() == record.KeyWord.ToUpper())
                {
                    // Replace removes every occurrence of the matched prefix, not only the leading
                    // one: "#1#2" becomes "12".
                    return text.Replace(text.Substring(0, record.KeyWord.Length), "");
                }
            }

            return searchText;
        }
        /// <summary>
        /// Generate localized search text.
        /// </summary>
        /// <returns></returns>
        private string GenerateLocalizedSearchText()
        {
            // Works on the computed SearchText, so the keyword is already in place before it is
            // localized.
            var searchText = SearchText;
            if (string.IsNullOrEmpty(searchText))
            {
                return string.Empty;
            }

            var searchTypeRecords = GetSearchTypeKeyWordData(SearchType);
            if (searchTypeRecords == null || searchTypeRecords.Count < 1)
            {
                return searchText;
            }

            // Unlike the prefix checks, this finds the keyword anywhere and matches case exactly;
            // the first such record in table order has every occurrence replaced, e.g. "title:" in
            // "title:report" becomes the NFP_SEARCH_KEYWORD_TITLE resource.
            foreach (var record in searchTypeRecords)
            {
                if (!string.IsNullOrEmpty(record.KeyWord) && searchText.Contains(record.KeyWord))
                {
                    return searchText.Replace(record.KeyWord, record.KeyWordLocalized).Trim();
                }
            }

            // Text that holds no keyword of the current type, such as any Folders search, is shown
            // unchanged.
            return searchText;
        }
        #endregion
    }
}
