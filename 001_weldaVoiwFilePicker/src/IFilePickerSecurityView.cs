/*
 * Describes a security view with a group-members event and an unable-to-access flag.
 */
namespace weldaVo.iwFilePicker
{
    using System;

    public interface IFilePickerSecurityView : IFilePickerCtrl
    {
        event EventHandler<object> ViewGroupMembers;

        bool DisplayUnableToAccessView { get; set; }
    }
}
