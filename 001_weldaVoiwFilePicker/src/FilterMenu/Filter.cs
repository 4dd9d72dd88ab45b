/*
 * Describes one filter entry and its nested options. The kind is fixed by the FilterType passed to
 * the constructor, and each Is* flag and ShowDateRange is computed from it when read. The other
 * settings are plain mutable properties.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;

namespace weldaVo.iwFilePicker.FilterMenu
{
    [ExcludeFromCodeCoverage]
    public class Filter
    {
        public Filter(string name, FilterType type, object filterId = null)
        {
            FilterName = name;
            Type = type;
            // With no id given, the name also serves as the id, so two filters with the same name
            // and no id share an id.
            FilterId = filterId ?? name;
            // Starts with an empty, non-null option collection.
            FilterOptions = new ObservableCollection<Filter>();
        }

        public bool IsCommand { get; set; }

        public bool IsColumnBased { get; set; }

        public FilterDataType FilterDataType { get; set; }

        public FilteredColumnDataTypes FilteredColumnDataTypes { get; set; }

        /// <summary>
        /// Name of filter
        /// </summary>
        public string FilterName { get; set; }

        /// <summary>
        /// label of value. The meaning will vary depending on underlying type.
        /// </summary>
        public string FilterLabel { get; set; }

        /// <summary>
        /// Filter Id - can be a string or a PropertyEnum as defined by the WSProfileAttributeID
        /// </summary>
        public object FilterId { get; set; }
        
        public FilterType Type { get; }
        
        public bool IsDivisor => Type == FilterType.Separator;

        public bool IsTextOnly => Type == FilterType.TextOnly;

        public bool IsMessageOnly => Type == FilterType.MessageOnly;

        /// <summary>
        /// Defaults to true, so a filter allows multiple selection only when this is set to false.
        /// </summary>
        public bool IsSingleSelect { get; set; } = true;

        /// <summary>
        /// True for both DateSource and ExtendedDateSource, while IsDateSource below is true only
        /// for DateSource.
        /// </summary>
        public bool ShowDateRange => Type == FilterType.DateSource || Type == FilterType.ExtendedDateSource;

        public bool IsChildOnly => Type == FilterType.ChildOnly;

        public bool IsSelectAll => Type == FilterType.SelectAll;

        public bool IsReset => Type == FilterType.Reset;

        public bool IsClear => Type == FilterType.Clear;

        public bool IsSource => Type == FilterType.Source;

        public bool IsTextSource => Type == FilterType.TextSource;

        public bool IsTopFive => Type == FilterType.TopFive;
        
        public bool IsSourceSearchParent => Type == FilterType.IsSourceSearchParent;

        public bool IsDateSource => Type == FilterType.DateSource;

        public bool IsOptionalFilterType { get; set; }

        public bool IsDefault { get; set; }

        public FilterContainerType FilterContainerType { get; set; }

        public ObservableCollection<Filter> FilterOptions { get; set; }
    }
}
