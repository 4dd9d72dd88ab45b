/*
 * Sources of tab bar search items, with explicit values from 0 to 5.
 */
namespace weldaVo.iwFilePicker.TabBar
{
    public enum TabBarSearchItemsSource
    {
        None = 0,
        BasicSearchPanel = 1,
        WorkSpace = 2,
        Folder = 3,
        Client = 4,
        AdvancedSearchPanel = 5
    }
}
