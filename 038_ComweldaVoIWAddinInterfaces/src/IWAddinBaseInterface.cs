using weldaVo.IWInterfaces;

namespace Com.weldaVo.IWAddinInterfaces
{
    /// <summary>
    /// A command the add-in runs: a repository command (Initialize, Execute, Options, ExecuteFailed
    /// come from IWCommand) whose context and status the add-in sets before each run.
    /// </summary>
    public interface IWAddinBaseInterface : IWCommand
    {
        /// <summary>Name of the command, used in messages and logs.</summary>
        string Name { get; }

        /// <summary>The add-in's context items, handed to the command before it runs.</summary>
        IWContextItems ContextItems { get; set; }

        /// <summary>Result of the last run; the add-in resets it before each run.</summary>
        IWCommandExecuteStatus CommandExecuteStatus { get; set; }

        /// <summary>Whether the command may show dialogs while it runs.</summary>
        bool IsUIVisible { get; set; }

        /// <summary>Connection state of the server the command works against.</summary>
        IWEnumConnectionMode ConnectionMode { get; }
    }
}
