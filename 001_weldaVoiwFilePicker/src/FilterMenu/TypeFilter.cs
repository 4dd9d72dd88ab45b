namespace weldaVo.iwFilePicker.FilterMenu
{
    /// <summary>
    /// Defines a type filter that operates on a SearchCriteria.Type Property.
    /// </summary>
    public class FilePickerTypeFilter : IFilePickerTypeFilter
    {
        /// <summary>
        /// Name of filter
        /// </summary>
        public string FilterName { get; set; }

        /// <summary>
        /// Property configuration for the filter. Can include multiple types
        /// </summary>
        public ITypeFilterProperty FilterProperty { get; set; }
    }

    /// <summary>
    /// Property configuration for the filter. Uses one or more TypeFilterValue to indicate the possible type values that are included.
    /// </summary>
    public class TypeFilterProperty : ITypeFilterProperty
    {
        /// <summary>
        /// Filter Id that can be used to determine if the entry is checked. For Example: RelationalFilter.RelationFilterId
        /// </summary>
        public string FilterId { get; set; }

        /// <summary>
        ///  If True, the item will appear checked by default
        /// </summary>
        public bool IsDefault { get; set; }

        /// <summary>
        /// This is the index used to fill the IN part of the IN(...) clause placed in the File Type filter
        /// </summary>
        public uint FilterTypeIndex { get; set; }
    }

}
