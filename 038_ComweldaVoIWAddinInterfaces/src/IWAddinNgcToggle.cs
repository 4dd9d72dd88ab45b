using System;
using System.Threading;
using weldaVo.IWInterfaces;

namespace Com.weldaVo.IWAddinInterfaces
{
    /// <summary>
    /// A command that switches a document between classic and cloud co-authoring, and reopens it
    /// through the add-in.
    /// </summary>
    public interface IWAddinNgcToggle
    {
        /// <summary>Opens a repository document in the host without UI; true when it was opened.</summary>
        Func<IWDocument, bool> Open { get; set; }

        /// <summary>Context of the host's UI thread, to call Open on.</summary>
        SynchronizationContext SyncContext { get; set; }
    }
}
