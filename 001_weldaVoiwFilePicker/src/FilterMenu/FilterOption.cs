/*
 * Pairs one filter option value of any type with its default flag and container type.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json.Linq;

namespace weldaVo.iwFilePicker.FilterMenu
{
    public class FilterOption
    {
        public object Option { get; set; }
        public bool IsDefault { get; set; }
        public FilterContainerType FilterContainerType { get; set; }
    }
}
