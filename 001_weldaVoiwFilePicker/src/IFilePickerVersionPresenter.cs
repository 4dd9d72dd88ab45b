/*
 * Disposable presenter for document versions. It loads an object's versions asynchronously and
 * cancellably, allows single or multiple selection, and reports the selection as an object array.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using weldaVo.IWInterfaces;

namespace weldaVo.iwFilePicker
{
    public interface IFilePickerVersionPresenter : IDisposable
    {
        event EventHandler<object[]> SelectionChanged;
        Task ViewVersion(IWObject iWObject, CancellationToken token);
        IWObject CurrentObject { get; set; }
        bool MultipleSelection { get; set; }
        object[] SelectedVersions { get; set; }
        void ClearSelectedVersions();
    }    
}
