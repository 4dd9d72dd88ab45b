/*
 * Disposable presenter for the work pane. It shows an object asynchronously with cancellation,
 * manages single or multiple version selection, toggles a selected-item message, and raises
 * where-used and version selection events.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using weldaVo.IWInterfaces;

namespace weldaVo.iwFilePicker
{
	public interface IFilePickerWorkPanelPresenter : IDisposable
    {
        event EventHandler<string> WhereUsedDatabase;

        event EventHandler<object> WhereUsed;

        event EventHandler<object[]> VersionSelectionChanged;
        
        bool MultipleVersionSelection { get; set; }

        object[] SelectedVersions { get; }

        bool Visible { get; set; }

        void ClearSelectedVersions();

        void ShowSelectedItemToViewMessage(bool bShow);

        Task View(IWObject iWObject, CancellationToken token);
    }
}
