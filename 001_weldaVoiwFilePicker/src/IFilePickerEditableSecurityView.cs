/*
 * Adds trustee lookup and the adding or removing of user groups to IFilePickerSecurityView.
 */
namespace weldaVo.iwFilePicker
{
    using weldaVo.iwFilePicker.Common;
    using System;

    public interface IFilePickerEditableSecurityView : IFilePickerSecurityView, IFilePickerCtrl
    {
        event EventHandler<LookupEventArgs> LookUp;
        event EventHandler<object> RemoveUserGroup;
        /// <summary>
        /// AddUserGroup carries an array, so several entries arrive in one event; RemoveUserGroup
        /// carries one object.
        /// </summary>
        event EventHandler<object[]> AddUserGroup;
    }
}
