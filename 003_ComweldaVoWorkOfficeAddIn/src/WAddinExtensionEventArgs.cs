using System;
using System.Collections.Generic;
using Com.weldaVo.IWAddinInterfaces;
using weldaVo.IWInterfaces;

namespace Com.weldaVo.WorkOfficeAddIn
{
    /// <summary>
    /// What an extension is told about a command or document event, and what it may change:
    /// the callback status (Cancel stops the command), the cancel flag of a document event,
    /// and the UI object handed on with the command.
    /// </summary>
    public class WAddinExtensionEventArgs : EventArgs
    {
        public object Subject { get; set; }

        public string FileName { get; set; }

        /// <summary>The merge operation (IWAddinEvent value) of a merge-documents event.</summary>
        public int FileOperation { get; set; }

        public IWEnumCallbackStatusType Status { get; set; }

        public bool Cancel { get; set; }

        public object UI { get; set; }

        public Exception Error { get; set; }

        public IWOptions Options { get; set; }

        public IWContextItems ContextItems { get; set; }

        /// <summary>The follow-up tasks an extension hands back after a command succeeded.</summary>
        public List<IWAddinBaseInterface> TaskList { get; set; }
    }
}
