/*
 * Adds document state to IFilePickerItem. Callers can set the status flags, version, size and
 * number. The workspace, class, subclass and edit-profile date are read-only through this
 * interface.
 */
namespace weldaVo.iwFilePicker
{
    using System;

    public interface IFilePickerDocument : IFilePickerItem
    {
        bool CheckedOut {
            get;
            set;
        }

        bool IsDeclared {
            get;
            set;
        }

        bool IsArchived {
            get;
            set;
        }

        bool IsExternal {
            get;
            set;
        }

        int Version {
            get;
            set;
        }

        long FileSize {
            get;
            set;
        }

        /// <summary>
        /// DocumentNumber and FileSize are long, so they hold values beyond the int range; Version
        /// stays an int.
        /// </summary>
        long DocumentNumber {
            get;
            set;
        }

        string WorkspaceId {
            get;
        }

        string WorkspaceName {
            get;
        }

        string Class {
            get;
        }

        string SubClass {
            get;
        }

        DateTime EditProfileDate {
            get;
        }
    }
}
