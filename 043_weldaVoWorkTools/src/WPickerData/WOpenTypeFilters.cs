using System;
using System.Collections;
using System.Collections.Generic;

namespace weldaVo.Work.Tools.WPickerData
{
    /// <summary>A file type offered by the open picker: its text and its file patterns.</summary>
    public class WOpenTypeFilter
    {
        public WOpenTypeFilter(string description, string[] types)
        {
            Description = description;
            Types = types;
        }

        public string Description { get; }

        public string[] Types { get; }
    }

    /// <summary>
    /// The file types the open picker offers, built from a caller's filter strings in the
    /// "Description|pattern;pattern" form (e.g. "Word|*.docx;*.doc").
    /// </summary>
    public class WOpenTypeFilters : List<WOpenTypeFilter>
    {
        public WOpenTypeFilters(ArrayList typeFilters)
        {
            foreach (object typeFilter in typeFilters)
            {
                string[] parts = (typeFilter?.ToString() ?? string.Empty).Split('|');
                string[] types = parts.Length > 1
                    ? parts[1].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                    : new string[0];
                Add(new WOpenTypeFilter(parts[0], types));
            }
        }
    }
}
