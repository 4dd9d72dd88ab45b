/*
 * Work pane view holding the profile, security, version and preview panels. It has tab selection
 * by index, a visibility flag, and show or hide calls for the version, preview and security tabs.
 */
using System;

namespace weldaVo.iwFilePicker
{
    public interface IFilePickerWorkPaneView : IFilePickerCtrl
    {
		event EventHandler<int> SelectionChanged;

		IFilePickerProfilesView ProfilesPanel { get; }
		IFilePickerSecurityView SecurityPanel { get; }
		IFilePickerVersionView VersionPanel { get; }
		IFilePickerPreviewView PreviewPanel { get; }

		int SelectedTab { get; set; }
        bool Visible { get; set; }

        void ShowVersionTab(bool bShow);
		void ShowPreviewTab(bool bShow);
		void ShowSecurityTab(bool bShow);
	}
}
