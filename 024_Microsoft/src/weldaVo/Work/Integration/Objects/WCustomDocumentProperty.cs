/*
 * Pairs a profile attribute ID with a property name and value, and shows the interface the value
 * as invariant-culture text.
 */
using System;
using weldaVo.IWInterfaces;

namespace weldaVo.Work.Integration.Objects
{
    /// <summary>A custom document property that holds a profile attribute's value.</summary>
    public class WCustomDocumentProperty : IWCustomDocumentProperty
    {
        public WSProfileAttributeID AttributeID { get; set; }
        public string PropertyName { get; set; }
        public object PropertyValue { get; set; }

        /// <summary>
        /// Formats numbers the same in every locale, so 1.5 reads "1.5"; a null value reads as an
        /// empty string.
        /// </summary>
        string IWCustomDocumentProperty.PropertyValue => Convert.ToString(PropertyValue, System.Globalization.CultureInfo.InvariantCulture);
    }
}
