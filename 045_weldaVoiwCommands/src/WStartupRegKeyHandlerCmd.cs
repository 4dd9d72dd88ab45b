using Com.weldaVo.iwCommandUtilities;
using Microsoft.Win32;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// Run when the Visio add-in has started: its start-up key of the user
    /// (Software\Microsoft\Visio\Addins\weldaVo.VisioVstoAddIn.15) keeps LoadBehavior 3 (load at
    /// start-up), which Visio lowers after a start it found slow. A missing key is left alone.
    /// </summary>
    public class WStartupRegKeyHandlerCmd : WBaseCommand
    {
        public const string VisioAddinKey = @"Software\Microsoft\Visio\Addins\weldaVo.VisioVstoAddIn.15";

        protected override int ExecuteCommand()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(VisioAddinKey, true))
            {
                if (key != null && !Equals(key.GetValue("LoadBehavior"), 3))
                {
                    key.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
                    Log.Info($"add-in {VisioAddinKey} loads at start-up again");
                }
            }
            CommandExecuteStatus = IWCommandExecuteStatus.Completed;
            return (int)EIWCmdErrorCodes.iwCmdErrOK;
        }
    }
}
