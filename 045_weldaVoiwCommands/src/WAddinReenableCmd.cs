using System;
using Com.weldaVo.iwCommandUtilities;
using Microsoft.Win32;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using weldaVo.iwObjects;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// Re-enables an Office add-in the host disabled: the add-in's key of the user (the link's
    /// "param", e.g. Software\Microsoft\Office\Word\Addins\&lt;add-in&gt;) gets LoadBehavior 3 (load at
    /// start-up) again.
    /// </summary>
    public class WAddinReenableCmd : WBaseCommand
    {
        protected override int ExecuteCommand()
        {
            string keyPath = (ContextItems?.ObjectByName("weldaVo.Command.CustomProperties") as IWContextItems)?.ObjectByName("param") as string;
            using (RegistryKey key = string.IsNullOrEmpty(keyPath) ? null : Registry.CurrentUser.OpenSubKey(keyPath, true))
            {
                if (key == null)
                {
                    OnExecuteFailed(new ArgumentException($"no add-in key '{keyPath}'"));
                    return (int)EIWCmdErrorCodes.iwCmdErrFailed;
                }
                key.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
            }
            Log.Info($"re-enabled add-in {keyPath}");
            CommandExecuteStatus = IWCommandExecuteStatus.Completed;
            return (int)EIWCmdErrorCodes.iwCmdErrOK;
        }
    }
}
