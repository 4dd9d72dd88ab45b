using weldaVo.iwFilePicker.FilterMenu;
using weldaVo.IWInterfaces;
using weldaVo.iwFilePicker.SearchPanel;
using weldaVo.iwObjects;
using System.Collections.Generic;
using System;
using System.Windows.Controls;

namespace weldaVo.iwFilePicker.Common
{
    /// <summary>
    /// These are stateless helpers shared by the presenters, and every method here is static.
    /// </summary>
    internal static class FilePickerPresenterCommon
    {
        /// <summary>
        /// Method to create the query parameters for REST API using the entered search text.
        /// </summary>
        /// <param name="searchItem">List item type search item</param>
        /// <returns>Rest query</returns>
        internal static IWRestQuery BuildFolderQueryParameters(SearchItem searchItem)
        {
            IWRestQuery folderQueryParam = new WRestQuery();

            string filterText = searchItem.SearchText;

            string titleSearch = "title:";
            string paramName = "name";

            // The "title:" prefix is checked first, so a text that holds both "title:" and
            // "keyword:" is treated as a title search.
            if (!string.IsNullOrEmpty(filterText) && filterText.IndexOf(titleSearch, 0, StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                //Means searching using title attribute
                //Format is title:<searchtext>
                //Eg title:Case, title:Archived
                int titleStringIndex = filterText.IndexOf(titleSearch, 0, StringComparison.InvariantCultureIgnoreCase);

                // Only the text after the first "title:" is used; whatever comes before the prefix
                // is dropped. For example, "x title: Case " gives "*Case*".
                folderQueryParam.Add(paramName, "*" + filterText.Substring(titleStringIndex + titleSearch.Length).Trim() + "*");
            }
            else if (!string.IsNullOrEmpty(filterText) && filterText.IndexOf("keyword:", 0, StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                //Means searching using keyword attribute
                //Format is keyword:<searchtext>
                //Eg keyword:Archived
                titleSearch = "keyword:";
                // The index is found again with "keyword:"; titleSearch was reassigned just above,
                // so the offset uses the keyword prefix length.
                int titleStringIndex = filterText.IndexOf(titleSearch, 0, StringComparison.InvariantCultureIgnoreCase);

                // Both prefix forms write the same "name" parameter, so the server cannot tell a
                // keyword search from a title search.
                folderQueryParam.Add(paramName, "*" + filterText.Substring(titleStringIndex + titleSearch.Length).Trim() + "*");
            }
            else if (!string.IsNullOrEmpty(filterText?.Trim()))
            {
                //Means searching using name
                folderQueryParam.Add(paramName, "*" + filterText + "*");
            }

            if (!string.IsNullOrEmpty(searchItem.ContainerId))
            {
                //If container id has value then search is initiated from list page
                folderQueryParam.Add("container_id", searchItem.ContainerId);
            }

            // Limit is always added, even when no name or container filter was set.
            folderQueryParam.Add("limit", searchItem.Limit);

            return folderQueryParam;
        }

       
        /// <summary>
        /// Merges two dictionaries. Value for a matching key is kept from dictionary1.
        /// </summary>
        /// <param name="dictionary1">First dictionary.</param>
        /// <param name="dictionary2">Second dictionary</param>
        /// <returns>Merged dictionary.</returns>
        internal static Dictionary<string,object> MergeDictionaries(Dictionary<string, object> dictionary1, Dictionary<string, object> dictionary2)
        {
            //We are not replacing the value with dictionary2. In this order of usage, dictionary1 is added with favorites and dictionary2 is from server.
            //We need to have server value over favorite value if there is a conlict on similar key.
            foreach (var value in dictionary2)
            {
                // When a key is in both, the value already in dictionary1 stays and dictionary2's
                // value is ignored.
                if (!dictionary1.ContainsKey(value.Key))
                {
                    dictionary1.Add(value.Key, value.Value);
                }
            }

            // dictionary1 is changed in place and returned, so callers holding it see the merged
            // entries.
            return dictionary1;
        }

        /// <summary>
        /// Merges two dictionaries. Value for a matching key is kept from dictionary1.
        /// </summary>
        /// <param name="dictionary1">First dictionary.</param>
        /// <param name="dictionary2">Second dictionary</param>
        /// <returns>Merged dictionary.</returns>
        internal static Dictionary<string, FilterOption> MergeDictionaries(Dictionary<string, FilterOption> dictionary1, Dictionary<string, FilterOption> dictionary2)
        {
            //We are not replacing the value with dictionary2. In this order of usage, dictionary1 is added with favorites and dictionary2 is from server.
            //We need to have server value over favorite value if there is a conlict on similar key.
            foreach (var value in dictionary2)
            {
                // Same rule as the object overload: an existing key in dictionary1 is never
                // overwritten.
                if (!dictionary1.ContainsKey(value.Key))
                {
                    dictionary1.Add(value.Key, value.Value);
                }
            }

            // dictionary1 is changed in place and returned.
            return dictionary1;
        }
    }
}
