/*
 * Holds the inputs of one browse request as settable properties with no checks or defaults, so
 * unset references stay null and FolderType stays 0.
 */
using System.Collections.Generic;
using weldaVo.IWInterfaces;

namespace weldaVo.iwFilePicker.Common
{
    public class FilePickeBrowseParameters : IFilePickeBrowseParameters
    {
         public IWWeldaVoServer ServerInstance { get; set; }
        public int FolderType { get; set; }
        public bool Recent { get; set; }
        public string ParentId { get; set; }
        public IWRestQuery SelectedFilterRestQuery { get; set; }
        /// <summary>
        /// Each filter key maps to an array of selected values.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, string[]> SelectedFilters { get; set; }
    }
}
