/*
 * Adds to the partial search tab bar view contract: a close event, a data context, the current
 * SearchItem, and an overlay event that carries a SearchType.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using weldaVo.iwFilePicker.SearchPanel;

namespace weldaVo.iwFilePicker
{		
	public partial interface IFilePickerSearchTabBarView: IFilePickerCtrl
    {
		event EventHandler CloseSearchClick;
        object DataContext { get; set; }
        SearchItem SearchItem { get; set; }
        event EventHandler<SearchType> PressButtonOverlayClicked;
    }
}
