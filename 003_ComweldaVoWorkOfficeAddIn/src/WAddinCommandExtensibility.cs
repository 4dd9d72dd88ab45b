using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Com.weldaVo.IWAddinInterfaces;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;

namespace Com.weldaVo.WorkOfficeAddIn
{
    /// <summary>
    /// The add-in's extension point, which the host's ThisAddIn creates and hands to the commands
    /// manager: before and after each command, before a document opens or is saved to the server
    /// and before documents are merged, it raises <see cref="Fired"/> with the event's name
    /// (the Fire_ method's name without the prefix) so that extensions can follow or cancel.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class WAddinCommandExtensibility : IWAddinCommandExtensibility, IWAddinCommandRaiseEventExtension
    {
        /// <summary>Raised for every extension event: its name and what it is about.</summary>
        public event Action<string, WAddinExtensionEventArgs> Fired;

        /// <summary>The commands manager of the add-in, set when it is initialized.</summary>
        public CommandsManager CommandsManager { get; set; }

        /// <summary>The server options the commands run with.</summary>
        public IWOptions Options => CommandsManager?.WOptions;

        private WAddinExtensionEventArgs Fire(string name, WAddinExtensionEventArgs args)
        {
            Log.Debug($"extension event {name}");
            Fired?.Invoke(name, args);
            return args;
        }

        public void Fire_CommandPreExecute(IWCommand command, ref object UI, ref IWEnumCallbackStatusType status)
        {
            var args = Fire("CommandPreExecute", new WAddinExtensionEventArgs { Subject = command, UI = UI, Status = status });
            UI = args.UI;
            status = args.Status;
        }

        public void Fire_CommandPostExecuteSucceeded(IWCommand command, ref IWEnumCallbackStatusType status)
        {
            status = Fire("CommandPostExecuteSucceeded", new WAddinExtensionEventArgs { Subject = command, Status = status }).Status;
        }

        /// <summary>After a command that ran a task list; the extensions' tasks come back (none by default).</summary>
        public void Fire_CommandPostExecuteSucceeded(IWCommand command, ref IWEnumCallbackStatusType status, out List<IWAddinBaseInterface> taskList)
        {
            var args = Fire("CommandPostExecuteSucceeded", new WAddinExtensionEventArgs { Subject = command, Status = status, TaskList = new List<IWAddinBaseInterface>() });
            status = args.Status;
            taskList = args.TaskList ?? new List<IWAddinBaseInterface>();
        }

        /// <summary>After a command that named a task configuration file; none comes back.</summary>
        public void Fire_CommandPostExecuteSucceeded(IWCommand command, ref IWEnumCallbackStatusType status, out string taskConfigFile)
        {
            Fire_CommandPostExecuteSucceeded(command, ref status);
            taskConfigFile = string.Empty;
        }

        /// <summary>After a command that named a follow-up task; the task is the command itself.</summary>
        public void Fire_CommandPostExecuteSucceeded(IWCommand command, ref IWEnumCallbackStatusType status, out IWAddinBaseInterface taskCommand)
        {
            Fire_CommandPostExecuteSucceeded(command, ref status);
            taskCommand = command as IWAddinBaseInterface;
        }

        public void Fire_CommandPostExecuteFailed(IWCommand command, Exception error, ref object UI, ref IWEnumCallbackStatusType status)
        {
            var args = Fire("CommandPostExecuteFailed", new WAddinExtensionEventArgs { Subject = command, Error = error, UI = UI, Status = status });
            UI = args.UI;
            status = args.Status;
        }

        public void Fire_CommandPostOnCancel(IWCommand command)
        {
            Fire("CommandPostOnCancel", new WAddinExtensionEventArgs { Subject = command });
        }

        public void Fire_DocumentBeforeOpen(string fileName, IWOptions options, IWContextItems contextItems, ref bool cancel)
        {
            cancel = Fire("DocumentBeforeOpen", new WAddinExtensionEventArgs { FileName = fileName, Options = options, ContextItems = contextItems, Cancel = cancel }).Cancel;
        }

        public void Fire_DocumentBeforeSaveAsOptions(object document, IWOptions options, IWContextItems contextItems, ref IWEnumCallbackStatusType status)
        {
            status = Fire("DocumentBeforeSaveAsOptions", new WAddinExtensionEventArgs { Subject = document, Options = options, ContextItems = contextItems, Status = status }).Status;
        }

        /// <summary>Before a document prints; an extension may cancel, else it continues.</summary>
        public void Fire_DocumentBeforePrint(object document, IWOptions options, IWContextItems contextItems, out IWEnumCallbackStatusType status)
        {
            status = Fire("DocumentBeforePrint", new WAddinExtensionEventArgs { Subject = document, Options = options, ContextItems = contextItems, Status = IWEnumCallbackStatusType.Continue }).Status;
        }

        /// <summary>Before a document closes; an extension may cancel, else it continues.</summary>
        public void Fire_DocumentBeforeClose(object document, IWOptions options, IWContextItems contextItems, out IWEnumCallbackStatusType status)
        {
            status = Fire("DocumentBeforeClose", new WAddinExtensionEventArgs { Subject = document, Options = options, ContextItems = contextItems, Status = IWEnumCallbackStatusType.Continue }).Status;
        }

        public void Fire_MergeDocuments(object document, string fileName, int fileOperation, ref bool cancel)
        {
            cancel = Fire("MergeDocuments", new WAddinExtensionEventArgs { Subject = document, FileName = fileName, FileOperation = fileOperation, Cancel = cancel }).Cancel;
        }
    }
}
