/*
 * Wraps a workspace shortcut by inheriting the workspace wrapper's members and forwarding the
 * shortcut target properties and Resolve to a typed reference to the same object, which must not
 * be null.
 */
using System;
using weldaVo.IWInterfaces;

namespace weldaVo.iwFilePicker.WObjectWrappers
{
    public class WWorkspaceShortcutWrapper : WWorkspaceWrapper, IWWorkspaceShortcut
    {

        private readonly IWWorkspaceShortcut _shortcut;

        public WWorkspaceShortcutWrapper(IWWorkspaceShortcut workspace, IWWeldaVoServer server) : base(workspace, server)
        {
            _shortcut = workspace ?? throw new ArgumentNullException(nameof(workspace));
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
        /// The resolved workspace is passed back as the wrapped shortcut gives it, not wrapped in a
        /// WWorkspaceWrapper.
        /// </summary>
        public IWWorkspace Resolve()
        {
            return _shortcut.Resolve();
        }
        /// <summary>
        /// Unlike the other target members, TargetSubType has no setter.
        /// </summary>
        public string TargetSubType=> _shortcut.TargetSubType;
    }
}
