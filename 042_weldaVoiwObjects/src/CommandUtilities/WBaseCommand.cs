using System;
using Com.weldaVo.IWAddinInterfaces;
using weldaVo.IWInterfaces;

namespace Com.weldaVo.iwCommandUtilities
{
    /// <summary>
    /// Base of the commands: what the ribbon shows for a command (name, label, tips, picture,
    /// state), the context it runs in, and Execute, which runs the command's own work, sets its
    /// status and tells the listeners whether it succeeded or failed.
    /// </summary>
    public abstract class WBaseCommand : IWCommand
    {
        protected WBaseCommand()
        {
        }

        public virtual string Name { get; set; }

        public virtual string Label { get; set; }

        public virtual string Description { get; set; }

        public virtual string Supertip { get; set; }

        public virtual string Screentip { get; set; }

        public virtual bool Enabled { get; set; } = true;

        public virtual bool Visible { get; set; } = true;

        public virtual object Picture { get; set; }

        public virtual string HelpFile { get; set; }

        public virtual bool IsUIVisible { get; set; } = true;

        public virtual IWContextItems ContextItems { get; set; }

        public virtual IWCommandExecuteStatus CommandExecuteStatus { get; set; }

        public virtual IWOptions Options { get; set; }

        public event EventHandler OnRefresh;

        public event EventHandler<WCommandCallbackEventArgs> ExecuteSucceeded;

        public event EventHandler<WCommandExceptionCallbackEventArgs> ExecuteFailed;

        /// <summary>Takes the context the command runs in; the status starts again from None.</summary>
        public virtual void Initialize(IWContextItems contextItems)
        {
            ContextItems = contextItems;
            CommandExecuteStatus = IWCommandExecuteStatus.None;
        }

        /// <summary>
        /// Runs the command: 0 when done, 1 when the user cancelled, else failed. A command that
        /// sets no status gets the one its result says; ExecuteSucceeded follows a completed run.
        /// An exception sets Failed, raises ExecuteFailed and is thrown on to the caller.
        /// </summary>
        public virtual int Execute()
        {
            try
            {
                int result = ExecuteCommand();
                if (CommandExecuteStatus == IWCommandExecuteStatus.None)
                {
                    CommandExecuteStatus = result == 0 ? IWCommandExecuteStatus.Completed : result == 1 ? IWCommandExecuteStatus.Cancelled : IWCommandExecuteStatus.Failed;
                }
                if (CommandExecuteStatus == IWCommandExecuteStatus.Completed)
                {
                    ExecuteSucceeded?.Invoke(this, new WCommandCallbackEventArgs { CommandCallbackStatus = IWEnumCallbackStatusType.Continue });
                }
                return result;
            }
            catch (Exception ex)
            {
                CommandExecuteStatus = IWCommandExecuteStatus.Failed;
                ExecuteFailed?.Invoke(this, new WCommandExceptionCallbackEventArgs { Error = ex, CommandCallbackStatus = IWEnumCallbackStatusType.Continue });
                throw;
            }
        }

        /// <summary>The command's own work; returns 0 when done, 1 when cancelled, else failed.</summary>
        protected abstract int ExecuteCommand();

        /// <summary>Records a failure the command handled itself and tells the listeners.</summary>
        protected void OnExecuteFailed(Exception error)
        {
            CommandExecuteStatus = IWCommandExecuteStatus.Failed;
            ExecuteFailed?.Invoke(this, new WCommandExceptionCallbackEventArgs { Error = error });
        }

        /// <summary>Asks the ribbon to read the command's label, picture and state again.</summary>
        protected void Refresh()
        {
            OnRefresh?.Invoke(this, EventArgs.Empty);
        }
    }
}
