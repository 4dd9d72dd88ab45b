using System;
using System.Collections.Generic;
using weldaVo.IWInterfaces;

namespace Com.weldaVo.IWAddinInterfaces
{
    /// <summary>
    /// Tells that a command ran successfully, with the callback status and what, if anything, is
    /// to run after it: a list of commands, a task configuration file or one command.
    /// </summary>
    public class WCommandCallbackEventArgs : EventArgs
    {
        public IWEnumCallbackStatusType CommandCallbackStatus { get; set; }

        public List<IWAddinBaseInterface> TaskList { get; set; }

        public string TaskConfigFile { get; set; }

        public IWAddinBaseInterface TaskCommand { get; set; }
    }
}
