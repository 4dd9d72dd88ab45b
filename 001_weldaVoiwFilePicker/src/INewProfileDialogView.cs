/*
 * New profile dialog view: a profiles view with a cancellable closing event, a lookup event, a
 * modal show and a switch to an error state.
 */
using System.ComponentModel;

namespace weldaVo.iwFilePicker
{
    public interface INewProfileDialogView : IFilePickerProfilesView, IFilePickerCtrl
    {
        // Events 

        event CancelEventHandler Closing;

        event System.EventHandler<Common.LookupEventArgs> LookUp;

        // Methods
        bool? ShowDialog(object owner);
        void SetDialogToErrorState();
    }
}
