/*
 * Holds one advanced-search criterion as an ISearchTerm: an Id, a SearchVerb, a list of untyped
 * values, the multi-selected items and a label text.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace weldaVo.iwFilePicker.AdvancedSearch
{
    [ExcludeFromCodeCoverage]
    public class AdvancedSearchItem : ISearchTerm
    {
        public object Id { get; set; }

        public SearchVerb Verb { get; set; }

        public List<object> Values { get; set; }

        public object MultiSelectedItems { get; set; }
        public string CriteriaLabelText { get; set; }
    }
}
