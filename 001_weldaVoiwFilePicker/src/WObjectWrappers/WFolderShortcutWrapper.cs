/*
 * Wraps a folder shortcut: the folder wrapper supplies all ordinary folder members, including the
 * ServerName default and the cached Workspace, while this class forwards the shortcut's target
 * fields and Resolve to a typed reference to the same object.
 */
using System;
using weldaVo.IWInterfaces;

namespace weldaVo.iwFilePicker.WObjectWrappers
{
    public class WFolderShortcutWrapper : WFolderWrapper, IWFolderShortcut
    {
        private readonly IWFolderShortcut _shortcut;

        public WFolderShortcutWrapper(IWFolderShortcut folder, IWWeldaVoServer server) : base(folder, server)
        {
            _shortcut = folder ?? throw new ArgumentNullException(nameof(folder));
        }

        public string TargetDatabase
        {
            get => _shortcut.TargetDatabase;
            set => _shortcut.TargetDatabase = value;
        }
        public string TargetID
        {
            get => _shortcut.TargetID;
            set => _shortcut.TargetID = value;
        }
        public WSTypes TargetWStype
        {
            get => _shortcut.TargetWStype;
            set => _shortcut.TargetWStype = value;
        }
        /// <summary>
        /// The resolved folder is returned as the wrapped shortcut gives it; it is not wrapped in a
        /// WFolderWrapper here.
        /// </summary>
        public IWFolder Resolve()
        {
            return _shortcut.Resolve();
        }

        public string TargetFolder_Type
        {
            get => _shortcut.TargetFolder_Type;
            set => _shortcut.TargetFolder_Type = value;
        }
        public string TargetSubType
        {
            get => _shortcut.TargetSubType;
            set => _shortcut.TargetSubType = value;
        }
    }
}
