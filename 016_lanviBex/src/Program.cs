/*
 * A command-line cleanup tool: Main enables Windows Forms visual styles and returns the int from
 * WProgram.Execute as the process exit code, 0 for success and -1 for failure. Execute parses the
 * switches with WCmdLineArgs, logs context and requires membership in the Administrators role. It
 * then obtains running apps from WSafeCleanup and hands the work either to a GuidHandler for one
 * GUID or to a ProductMulHandler for product-wide cleanup. WCleanReg separately deletes a GUID's
 * Uninstall key and Installer dependency key, showing a message box on errors unless silent.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using jalvoTra;
using System.Linq;
using System.Security.Principal;
using System.Windows.Forms;
using imInstallerInterface;

namespace lanviBex
{
    // Excluded from coverage because this class has just a call to another class
    [ExcludeFromCodeCoverage]
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static int Main(string[] args)
        {
            // Can't remove it, otherwise GUI is not shown...
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // The returned value becomes the process exit code.
            return WProgram.Execute(args);
        }
    }

    /// <summary>
    /// To do cleanup the registry keys in the user computer.
    /// </summary>
    public class WCleanReg
    {
        /// <summary>
        /// A null or empty GUID throws; instances are built through the CreateInstance delegate.
        /// </summary>
        protected WCleanReg(string guid, bool silent)
        {
            if (string.IsNullOrEmpty(guid)) { throw new ArgumentNullException("guid"); }

            _guid = guid;
            _silent = silent;
        }


        /// <summary>
        /// Delete uninstall keys
        /// </summary>
        /// <remarks>
        /// prior version we looked over GeneralHandler.LocalMachineUninstallKey,
        /// but required a special rights to run uninstall.exe (for deletion of this
        /// the rights were not enough, it acts like is my "parent" and wants me to
        /// remove it with him)
        /// or simply remove it
        /// </remarks>
        public bool DeleteUninstallRegkey()
        {
            try
            {
                WLogger.Info("Attempt to DeleteUninstallRegkey " + _guid + " from SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall.");
                // The native Uninstall view is tried first; the WOW6432Node view is tried only
                // when that returns false, and success in either view gives true.
                if (WRegMgr.DeleteUninstallBasekey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall", _guid, Microsoft.Win32.RegistryHive.LocalMachine, false))
                {
                    return true;
                }
                else if (WRegMgr.DeleteUninstallWow6432Key("SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall", _guid, true))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                WLogger.Error(ex);
                // Silent mode only suppresses the message box; the log and console output are
                // still written.
                if (!_silent)
                {
                    WMessageBoxEx.Show(
                    ex.Message,
                    "weldaVo",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                }
                Console.WriteLine(ex.Message);
            }
            // Reached when neither deletion reported success or an exception occurred.
            return false;
        }


        /// <summary>
        /// Delete uninstall keys
        /// </summary>
        /// <remarks>
        /// prior version we looked over GeneralHandler.LocalMachineUninstallKey,
        /// but required a special rights to run uninstall.exe (for deletion of this
        /// the rights were not enough, it acts like is my "parent" and wants me to
        /// remove it with him)
        /// </remarks>
        public bool DeleteDependentsRegkey()
        {
            try
            {
                WLogger.Info("Attempt to delete Dependents keys of " + _guid + ".");
                // The result of the dependency-key deletion is returned as is.
                return WRegMgr.DeleteClasskey("Installer\\Dependencies", _guid, false);
            }
            catch (Exception ex)
            {
                WLogger.Error(ex);
                if (!_silent)
                {
                    WMessageBoxEx.Show(
                    ex.Message,
                    "weldaVo",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                }
                Console.WriteLine(ex.Message);
            }
            return false;
        }


        #region member
        private readonly string _guid;
        private readonly bool _silent;

        /// <summary>
        /// for test purpose only
        /// </summary>
        public new static
            Func<string, bool, WCleanReg> CreateInstance { get; }
            = (guid, silent) => new WCleanReg(guid, silent);
        #endregion
    }


    /// <summary>
    /// Turns the raw arguments into a remove mode, product identity, install location, log path and
    /// silent flag, all readable through properties.
    /// </summary>
    public class WCmdLineArgs
    {
        public WCmdLineArgs() { }

        public bool Parse(string[] args)
        {
            // Clears earlier results so that a repeated Parse starts fresh.
            ResetMembers();

            var nIdx = 0;
            var bShowHelp = false;
            while (nIdx < args.Length)
            {
                // Only the switch is uppercased for matching; values read later keep their
                // original case, trimmed.
                var arg = args[nIdx].Trim().ToUpperInvariant();
                // Unrecognised tokens fall to default and are skipped.
                switch (arg)
                {
                    case "/?":
                    case "?":
                        bShowHelp = true;
                        break;
                    case "/S":
                    case "/SILENT":
                        IsSilent = true;
                        break;
                    case "/LOC":
                    case "/DIR":
                        nIdx++;
                        // A path switch given as the last argument makes the whole parse fail.
                        if (nIdx == args.Length)
                        {
                            WLogger.Error("missing installation path in command line arguments, abort.");
                            return false;
                        }
                        InstallLocation = args[nIdx].Trim();
                        break;
                    case "/L":
                    case "/LOG":
                        nIdx++;
                        if (nIdx == args.Length)
                        {
                            WLogger.Error("missing debug log file full path in the command line arguments, abort.");
                            return false;
                        }
                        Log = args[nIdx].Trim();
                        // The logger is pointed at this file straight away, so the error lines
                        // later in this parse already go to it.
                        WLogger.LogFile = Log; 
                        break;
                    case "/UNINSTALL":
                        // Uninstall wins over /X, /ID and /K in any order, because
                        // CheckProductName does not change the mode once it is Uninstall.
                        RemoveMode = ERemoveType.Uninstall;
                        break;
                    case "/K":
                    case "/X":
                    case "/ID":
                    case "/PN":
                        // Step -1 means the switch was the last token, so parsing ends
                        // successfully and skips the final check; step 1 means the next token is a
                        // switch, so continue skips the increment and that switch is evaluated;
                        // step 0 moves past the consumed value.
                        if (!CheckProductName(arg, ref nIdx, args, out var step)) { return false; }
                        if (step == -1) { return true; }
                        else if (step == 1) { continue; }
                        break;
                    default:
                        break;
                }
                nIdx++;
            }

            // With no GUID, name or location, a help request shows an error and fails, no remove
            // mode fails, and any other mode falls back to the default product name, e.g.
            // "/UNINSTALL" alone.
            if (string.IsNullOrEmpty(Guid) &&
                string.IsNullOrEmpty(ProductName) &&
                string.IsNullOrEmpty(InstallLocation))
            {
                if (bShowHelp)
                {
                    WMessageBoxEx.Show(
                        telveToRes.LocalizableResources.ERR_MISSING_PRODUCTINFO,
                        "weldaVo",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                    return false;
                }
                else
                {
                    if (this.RemoveMode == ERemoveType.Unknown)
                    {
                        return false;
                    }
                    else
                    {
                        ProductName = "weldaVo Work Desktop for Windows";
                    }
                }
            }
            return true;
        }


        /// <summary>
        /// Sets the remove mode for the switch, then advances the shared index and reads the
        /// following token as a GUID, a product name or the next switch.
        /// </summary>
        private bool CheckProductName(string token, ref int i, string[] args, out int nextStep)
        {
            nextStep = 0;
            if (token == "/X" && RemoveMode != ERemoveType.Uninstall) { RemoveMode = ERemoveType.RemoveAll; }
            else if (token == "/ID" && RemoveMode != ERemoveType.Uninstall) { RemoveMode = ERemoveType.RemoveSelectGuid; }
            else if (token == "/K" && RemoveMode != ERemoveType.Uninstall) { RemoveMode = ERemoveType.KeepLatest; }

            // The index is moved onto the value token here; Parse's own increment then moves past
            // it.
            if (++i == args.Length)
            {
                nextStep = -1;
                if (token == "/PN")
                {
                    WLogger.Error("missing product name in command line arguments, abort.");
                    return false;
                }
                ProductName = "weldaVo Work Desktop for Windows";

                return true;
            }

            var arg = args[i].Trim();
            // This also returns true when a GUID was set earlier, so in "/ID {a} /PN name" the
            // name is consumed but ignored.
            if (!FoundMatchingGuid(arg))
            {
                // A switch in the value position means no value was given: /PN fails, and the
                // other switches fall back to the default product name.
                if (arg.StartsWith("/"))
                {
                    if (token == "/PN")
                    {
                        WLogger.Error("missing product name in command line arguments, abort.");
                        return false;
                    }
                    ProductName = "weldaVo Work Desktop for Windows";
                    //// go back one arg to evalute correctly
                    nextStep = 1;
                    return true;
                }

                ProductName = arg;
            }
            return true;
        }


        private bool FoundMatchingGuid(string arg)
        {
            // Any token with braces around at least one character counts, and the whole token,
            // surrounding text included, is stored; a match running over 100 ms throws
            // RegexMatchTimeoutException.
            if (System.Text.RegularExpressions.Regex.IsMatch(arg,
                                                             @"{(.+?)}",
                                                             System.Text.RegularExpressions.RegexOptions.None,
                                                             TimeSpan.FromMilliseconds(100)))
            {
                Guid = arg;
            }
            ///// if we found the guid, check for more params wont make sense we know what to delete..
            return !string.IsNullOrEmpty(Guid);
        }


        private void ResetMembers()
        {
            // Every field is reset except IsSilent; RemoveMode starts at Unknown.
            Guid = string.Empty;
            InstallLocation = string.Empty;
            ProductName = string.Empty;
            RemoveMode = ERemoveType.Unknown;
            Log = string.Empty;
        }

        #region Properties
        /// <summary>
        /// Set only by Parse or by a subclass; the virtual getter lets a subclass supply other
        /// values.
        /// </summary>
        public virtual string Guid
        {
            get;
            protected set;
        }

        public virtual string InstallLocation
        {
            get;
            protected set;
        }

        public virtual string ProductName
        {
            get;
            protected set;
        }

        public ERemoveType RemoveMode
        {
            get;
            protected set;
        }

        public bool IsSilent
        {
            get;
            protected set;
        }

        public string Log {
            get;
            protected set;
        }

        #endregion
    }


    public static class WProgram
    {
        /// <summary>
        /// Returns 0 on success and -1 on any failure: parsing, missing admin rights, an in-use
        /// block during uninstall, a handler failure or an exception.
        /// </summary>
        public static int Execute(string[] args)
        {
            var cmdLineArgs = new WCmdLineArgs();
            // A failed parse returns before context logging or the admin check.
            if (cmdLineArgs.Parse(args) == false)
            {
                WLogger.Error("Cannot process command line arguments, abort application.");
                return -1;
            }

            ReportContext(args);

            // A non-admin run returns -1 with only the logged role result.
            if (!IsElevatedRight()) { return -1; }

            int result;
            try
            {
                var shouldNotCleanWithRunningApps = false;
                List<IWRunningApp> runningApps = null;
                // Running apps are checked for every product except weldaVo Drive; for Drive the
                // list stays null, so nothing counts as in use.
                if (string.IsNullOrEmpty(cmdLineArgs.ProductName) || 
                                         (cmdLineArgs.ProductName.Equals("weldaVo Drive", StringComparison.OrdinalIgnoreCase))==false)
                {
                    // Produces both the block flag and the running-app list that the handlers
                    // receive.
                    shouldNotCleanWithRunningApps = WSafeCleanup.CreateInstance(cmdLineArgs.RemoveMode).ShouldNotCleanWithRunningApps(out runningApps);
                }

                // Only Uninstall mode is blocked by running apps here; other modes go on and pass
                // the list to the handler.
                if (cmdLineArgs.RemoveMode == ERemoveType.Uninstall & shouldNotCleanWithRunningApps)
                {
                    WLogger.Info("Should not handle due to app is not closed.");
                    result = -1;
                }
                else if (string.IsNullOrEmpty(cmdLineArgs.Guid) == false &&
                         cmdLineArgs.RemoveMode == ERemoveType.RemoveSelectGuid)
                {
                    // The GUID path is taken only when a GUID was parsed and /ID set
                    // RemoveSelectGuid; null is passed as the already-cleaned GUID list.
                    result = GuidHandler.CreateInstance(cmdLineArgs.Guid, cmdLineArgs.RemoveMode, cmdLineArgs.IsSilent).Cleanup(null, runningApps) ? 0 : -1;
                }
                else
                {
                    // Covers every other case; the GUID, name or location may be empty strings
                    // here.
                    var appInfo = WAppInfoBase.CreateInstance(cmdLineArgs.Guid, cmdLineArgs.ProductName, cmdLineArgs.InstallLocation);
                    result = ProductMulHandler.CreateInstance(appInfo, cmdLineArgs.RemoveMode, cmdLineArgs.IsSilent).Cleanup(runningApps) ? 0 : -1;
                }
            }
            catch (Exception ex)
            {
                WLogger.Error(ex);
                result = -1;
            }

            return result;
        }

        /// <summary>
        /// Checks the current token's membership in the built-in Administrators role; any exception
        /// counts as not elevated.
        /// </summary>
        private static bool IsElevatedRight()
        {
            try
            {
                using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                {
                    var principal = new WindowsPrincipal(identity);

                    var isRunningasAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);
                    WLogger.Info($"running as admin: {isRunningasAdmin}");

                    return isRunningasAdmin;
                }
            }
            catch (Exception ex)
            {
                WLogger.Error(ex);
                return false;
            }
        }
        
        /// <summary>
        /// Instrument this cleanup process with additional diagnostic info
        /// </summary>
        private static void ReportContext(string[] args)
        {
            // Diagnostic logging only; any failure is swallowed so it never affects the cleanup.
            try
            {
                if (args != null)
                {
                    string cmdArgs = string.Join(" ", args);
                    WLogger.Info("arguments: " + cmdArgs);
                }

                // The session ID is logged to show which logon session ran the cleanup.
                int sessionId = WProcess.GetCurrentProcess().SessionId;
                WLogger.Info($"The current process session ID is {sessionId}.");
            }

            //// don't require this diagnostic info for cleanup but it is quite nice to have IMO
            catch
            {
            }
        }
    }
}
