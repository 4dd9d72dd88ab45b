/*
 * Defines search verbs and a search term made of an id, a verb, a list of values, multi-selected
 * items and a criteria label. SearchVerb.None is 0, so an unset verb reads as None.
 */
using System.Collections.Generic;
using weldaVo.iwFilePicker.AdvancedSearch.Controls;

namespace weldaVo.iwFilePicker
{
    public enum SearchVerb
    {
        None,
        Contains,
        ExactlyMatch,
        NotContains,
        Is,
        Between,
        GreaterThan,
        LessThan,
        MultipleValues,
        On,
        After,
        Before,
        Today,
        Yesterday,
        Last7Days,
        Last30Days,
        IsOneOf
    }

    public interface ISearchTerm
    {
        object Id { get; set; }
        SearchVerb Verb { get; set; }
        List<object> Values { get; set; }
        object MultiSelectedItems { get; set; }
        string CriteriaLabelText { get; set; }
    }
}
