/*
 * A command is handed its context items through Initialize and run through Execute, which returns
 * an int. It reports failures through the ExecuteFailed event, and its outcome is read from
 * CommandExecuteStatus.
 */
using System;

namespace weldaVo.IWInterfaces
{
    /// <summary>A command run with context items and options.</summary>
    public interface IWCommand
    {
        IWContextItems ContextItems { get; }
        IWCommandExecuteStatus CommandExecuteStatus { get; }
        /// <summary>
        /// Options is write-only, so a command can be given options but callers cannot read them
        /// back through this interface.
        /// </summary>
        IWOptions Options { set; }
        void Initialize(IWContextItems contextItems);
        int Execute();
        event EventHandler<WCommandExceptionCallbackEventArgs> ExecuteFailed;
    }
}
