/*
 * Disposable presenter for the user tab bar. It reports a selected user as a string and tracks
 * location, selected item and offline mode. Server changes are passed in through
 * ServerConnectionChanged.
 */
using System;
using System.Windows;
using weldaVo.IWInterfaces;

namespace weldaVo.iwFilePicker
{
    public interface IFilePickerUserTabBarPresenter : IDisposable
    {
        event EventHandler<string> SelectUser;
        IFilePickerContainer Location { set; get; }

        void ServerConnectionChanged(IWWeldaVoServer serverInstance);

        object SelectedUserItem { get; set; }

        bool OfflineMode {  get; set; }
    }
}
