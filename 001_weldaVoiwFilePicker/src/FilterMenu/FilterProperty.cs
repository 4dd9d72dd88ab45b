using System;
using weldaVo.IWInterfaces;

namespace weldaVo.iwFilePicker.FilterMenu
{
    /// <summary>
    /// Filter property
    /// </summary>
    public class FilterProperty : IFilterProperty
    {
        /// <summary>
        /// Gets or sets filter type
        /// </summary>
        public FilterType FilterType { get; set; }

        /// <summary>
        /// Gets or sets column name in document list
        /// </summary>
        public string ColumnName { get; set; }

        /// <summary>
        /// Gets or sets whether the filter is column based
        /// </summary>
        public bool IsColumnBased { get; set; }

        /// <summary>
        /// Gets or sets control center property
        /// </summary>
        public string[] ControlCenterProperty { get; set; }

        /// <summary>
        /// Gets or sets filter structural type
        /// </summary>
        public FilteredColumnDataTypes FilterStructuralType { get; set; }

        /// <summary>
        /// Get or ser filter order
        /// </summary>
        public int Order { get; set; }

        /// <summary>
        /// Gets or sets filter data type
        /// </summary>
        public FilterDataType FilterDataType { get; set; }

        /// <summary>
        /// Column Based Filter Data Json ValueId.
        /// </summary>
        public string ColumnBasedFilterJsonValueId { get; set; }

        /// <summary>
        /// Set Profile Attribute Id
        /// </summary>
        public WSProfileAttributeID ProfileAttributeID { get; set; }

        /// <summary>
        /// default constructor
        /// </summary>
        public FilterProperty()
        {
        }
    }
}
