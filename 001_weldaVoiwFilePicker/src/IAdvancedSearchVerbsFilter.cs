/*
 * Exposes a search-verbs CollectionViewSource and an event using WPF's FilterEventArgs, whose
 * Accepted flag decides whether an item stays in a collection view.
 */
namespace weldaVo.iwFilePicker
{
    using System;
    using System.Windows.Data;

    public interface IAdvancedSearchVerbsFilter
    {
        event EventHandler<FilterEventArgs> SearchVerbsFilter;

        CollectionViewSource SearchVerbsDataView { get; }
    }
}
