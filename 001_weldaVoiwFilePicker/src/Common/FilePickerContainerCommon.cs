/*
 * Three methods wrap IWObject arrays from the server into IFilePickerItem lists of documents,
 * folders or workspaces. UpdateScopeWithSearchItem adds the container, custom tab and subtree
 * entries of the selected search item and filters to a search parameter dictionary.
 * AddEmailSenderOrRecipient reports whether search text begins with an email sender or recipient
 * keyword.
 */
using weldaVo.iwFilePicker.DataService;
using weldaVo.iwFilePicker.DataGrid;
using weldaVo.iwFilePicker.SearchPanel;
using weldaVo.iwFilePicker.TabBar;
using weldaVo.IWInterfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using static weldaVo.iwFilePicker.Common.FilePickerConstants;

namespace weldaVo.iwFilePicker.Common
{
    public static class FilePickerContainerCommon
    {
        /// <summary>
        /// A null array gives an empty list. Elements with a null ID are skipped, so the list can
        /// be shorter than the array.
        /// </summary>
        internal static List<IFilePickerItem> GetDocumentListItems(IWObject[] objArray,IWWeldaVoServer server)
        {
            List<IFilePickerItem> listItems = new List<IFilePickerItem>();
            if (objArray != null)
            {
                for (int i = 0; i < objArray.Length; i++)
                {
                    //add only if the `id` properties is not null
                    if (objArray[i].ID != null)
                    {
                        var cFilePickerDocument = new CFilePickerDocument(server, objArray[i]);
                        listItems.Add(cFilePickerDocument);
                    }
                }
            }
            return listItems;
        }

        internal static List<IFilePickerItem> GetFolderListItems(IWObject[] folderArray,  IWWeldaVoServer serverInstance)
        {
            List<IFilePickerItem> listItems = new List<IFilePickerItem>();
            if (folderArray != null)
            {
                for (int i = 0; i < folderArray.Length; i++)
                {
                    if (folderArray[i].ID != null)
                    {
                        // Uses the same ID filtering as documents, and also passes the server's
                        // RestAgency to each folder.
                        var folderItem = new CFilePickerFolder(serverInstance.RestAgency, serverInstance, folderArray[i]);
                        listItems.Add(folderItem);
                    }
                }
            }
            return listItems;
        }
        
        internal static List<IFilePickerItem> GetWorkspaceListItems(IWObject[] objectArray,
        IWWeldaVoServer wWeldaVoServer) 
        { 
            var derivedCollection = new List<IFilePickerItem>();
            if (objectArray != null)
            {
            	// Unlike the other two builders, this one has no ID check, so every element is
            	// wrapped.
            	for (int i = 0; i < objectArray.Length; i++)
            	{
                    var cFilePickerWorkspace = new CFilePickerWorkspace(wWeldaVoServer, objectArray[i]);
                    derivedCollection.Add(cFilePickerWorkspace);
            	}
            }
            return derivedCollection;
        }

        /// <summary>
        /// Adds entries to the passed dictionary itself, then returns a filtered copy. A null
        /// searchItem returns the original unfiltered. Example: {query: ""} with ContainerId "c1",
        /// type Documents and no subtree filters gives {include_subtree: true}.
        /// </summary>
        internal static Dictionary<string, object> UpdateScopeWithSearchItem(Dictionary<string, object> dictionary, SearchItem searchItem, System.Collections.Generic.Dictionary<string, string[]> selectedFilters)
        {
            if (searchItem == null)
                return dictionary;
            //get 'container_id' value if it is a subtree search
            if (!dictionary.ContainsKey(ContainerId)
                && (selectedFilters.ContainsKey(FilterIdIncludeSubtree) || selectedFilters.ContainsKey(FilterIdExcludeSubtree)))
            {
                //scope
                dictionary.Add(ContainerId, searchItem.ContainerId);
            }
            // Dictionary.Add throws if this key is already present. The key is read from a new
            // configuration object on each access.
            if(searchItem.SearchItemsSource == TabBarSearchItemsSource.Client)
                dictionary.Add(CustomTabMetaData, searchItem.ContainerId);

            if (!string.IsNullOrEmpty(searchItem.ContainerId)
                && IsDocumentSearch(searchItem.SearchType) && !dictionary.ContainsKey(IncludeSubTree))
            {
                dictionary.Add(IncludeSubTree, true);
            }

            // Drops every value that is null or renders as empty text, such as a container_id
            // taken from a null ContainerId. A true value renders as "True", so it stays.
            return dictionary.Where(d => !String.IsNullOrEmpty(d.Value?.ToString()))
                             .ToDictionary(c => c.Key, d => d.Value);
           
        }

        static bool IsDocumentSearch(SearchType searchType)
        {
            if (searchType == SearchType.Documents || 
                searchType == SearchType.Emails ||
                searchType == SearchType.Docs_And_Emails) 
                return true;
            else
                return false;
        }
        /// <summary>
        /// Builds a new array on each access.
        /// </summary>
        internal static string[] UserEmailSearchKeywords => new string[] { FilePickerConstants.From, FilePickerConstants.To, FilePickerConstants.Fr };

        /// <summary>
        /// Lowercases the text before the first colon and checks it against from, to and fr.
        /// "From:x" gives true, while " from:x" and "subject:x" give false.
        /// </summary>
        public static bool AddEmailSenderOrRecipient(SearchItem searchItem)
        {
            if (searchItem == null || !searchItem.SearchText.Contains(":"))
            {
                return false;
            }
            var keyWord = searchItem.SearchText.Substring(0, searchItem.SearchText.IndexOf(":")).ToLower();
            return !string.IsNullOrEmpty(searchItem.SearchText)
                && searchItem.SearchText.Contains(":") && UserEmailSearchKeywords.Contains(keyWord);
        }

        /// <summary>
        /// Creates a new FilePickerConfiguration on every read.
        /// </summary>
        private static string CustomTabMetaData
        { 
            get 
            {
                var data = new FilePickerConfiguration();
                return data.CustomTabMetadataField;
            }
        }
    }
}
