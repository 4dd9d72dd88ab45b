/*
 * Reports whether search text begins with an email sender or recipient keyword, only for email and
 * combined document-and-email searches.
 */
using weldaVo.iwFilePicker.SearchPanel;
using weldaVo.IWInterfaces;
using weldaVo.iwFilePicker.DataGrid;
using System;
using System.Linq;
using static weldaVo.iwFilePicker.Common.FilePickerConstants;

namespace weldaVo.iwFilePicker.Common
{
    public static class FilePickerViewModelCommon
    {
        public static bool IsEmailSearchKeyWord(string searchText, SearchType searchType)
        {
            // The search type is checked first, so "to:x" returns true for Emails but false for
            // Documents.
            if (searchType != SearchType.Emails && searchType != SearchType.Docs_And_Emails)
            {
                return false;
            }
            if (string.IsNullOrEmpty(searchText))
            {
                return false;
            }
            if (!searchText.Contains(":"))
            {
                return false;
            }
            var keyWord = searchText.Substring(0, searchText.IndexOf(":")).ToLower();

            return FilePickerContainerCommon.UserEmailSearchKeywords.Contains(keyWord);
        }
    }
}
