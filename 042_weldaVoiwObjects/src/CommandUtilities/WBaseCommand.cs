using System;
using weldaVo.IWInterfaces;

namespace Com.weldaVo.iwCommandUtilities
{
    /// <summary>
    /// The base of the commands: the context items and options a command is given, whether it
    /// may show its UI, and the status of its last run; a run that fails raises ExecuteFailed.
    /// </summary>
    public abstract class WBaseCommand : IWCommand
    {
        public virtual IWContextItems ContextItems { get; set; }

        public virtual IWCommandExecuteStatus CommandExecuteStatus { get; set; }

        public virtual IWOptions Options { get; set; }

        /// <summary>Whether the command may show dialogs; a command run silently decides by itself.</summary>
        public virtual bool IsUIVisible { get; set; }

        public event EventHandler<WCommandExceptionCallbackEventArgs> ExecuteFailed;

        public virtual void Initialize(IWContextItems contextItems)
        {
            ContextItems = contextItems;
            CommandExecuteStatus = IWCommandExecuteStatus.None;
        }

        public abstract int Execute();

        /// <summary>Records the failure and tells the listeners.</summary>
        protected void OnExecuteFailed(Exception error)
        {
            CommandExecuteStatus = IWCommandExecuteStatus.Failed;
            ExecuteFailed?.Invoke(this, new WCommandExceptionCallbackEventArgs { Error = error });
        }
    }
}
