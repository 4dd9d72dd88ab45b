/*
 * Sets the product's Outlook, Word, Excel, PowerPoint, Visio and Project add-ins back to enabled,
 * both at start-up and whenever their registry state changes. The constructor picks the Resiliency
 * key paths for the installed Office version and builds one RegistryMonitor per add-in key and per
 * DisabledItems key. It also decides per host whether to act at all, based on the machine-wide
 * LoadBehavior. Start reads the re-enable option, clears DisabledItems entries, repairs
 * LoadBehavior where allowed, and then wires change handlers that repeat those repairs on a
 * one-second one-shot timer. In notify mode, LoadBehavior repairs become an OK/Cancel prompt sent
 * over a named pipe; Close unwires what Start wired and Dispose releases every monitor.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

using weldaVo.Utilities;
using weldaVo.iwCommands;
using weldaVo.iwObjects;
using System.Timers;
using System.Text;
using weldaVo.Common.Properties;

namespace weldaVo.iwAgent
{
	///////////////////////////////////////////////////////////////////////////
	public class WAddinEnableServiceManager : WServiceManager
	{
        #region Members

        /// <summary>
        /// Registry value name read and written under every add-in key. The code treats only 3 as
        /// enabled. Any other number, including a missing value (which Convert.ToInt32 turns into
        /// 0), counts as needing a restore.
        /// </summary>
        private static readonly string strLoadBehavior     = "LoadBehavior";

        /// <summary>
        /// Per-user add-in key paths. ShouldMonitorAddin also looks up the same paths under HKLM,
        /// they are passed as the key path to PromptToReEnableAddin, and they are matched by
        /// substring to pick display names.
        /// </summary>
        private static readonly string strOutlookAddinkey = @"Software\Microsoft\Office\Outlook\Addins\weldaVo.Outlook.VstoAddIn.15";

        private static readonly string strWordAddinkey = @"Software\Microsoft\Office\Word\Addins\weldaVo.WordVstoAddIn.15";

        private static readonly string strExcelAddinkey = @"Software\Microsoft\Office\Excel\Addins\weldaVo.ExcelVstoAddIn.15";

        private static readonly string strPowerPointAddinkey = @"Software\Microsoft\Office\PowerPoint\Addins\weldaVo.PowerPointVstoAddIn.15";

        private static readonly string strVisioAddinkey = @"Software\Microsoft\Visio\Addins\weldaVo.VisioVstoAddIn.15";

        private static readonly string strMSProjectAddinkey = @"Software\Microsoft\Office\MS Project\Addins\weldaVo.ProjectVstoAddIn.15";

        /// <summary>
        /// One monitor per add-in key under HKCU, built at field initialization; each only starts
        /// watching when Start subscribes a handler and calls Start on it.
        /// </summary>
        private readonly RegistryMonitor m_OutlookRegMon = new RegistryMonitor(RegistryHive.CurrentUser, strOutlookAddinkey);

        private readonly RegistryMonitor m_WordRegMon = new RegistryMonitor(RegistryHive.CurrentUser, strWordAddinkey);

        private readonly RegistryMonitor m_ExcelRegMon = new RegistryMonitor(RegistryHive.CurrentUser, strExcelAddinkey);

        private readonly RegistryMonitor m_PowerPointRegMon = new RegistryMonitor(RegistryHive.CurrentUser, strPowerPointAddinkey);

        private readonly RegistryMonitor m_VisioRegMon = new RegistryMonitor(RegistryHive.CurrentUser, strVisioAddinkey);

        private readonly RegistryMonitor m_MSProjectRegMon = new RegistryMonitor(RegistryHive.CurrentUser, strMSProjectAddinkey);

        /// <summary>
        /// The Resiliency monitors are assigned in the constructor after their key paths have been
        /// adjusted for the installed version, so each watches the path chosen there.
        /// </summary>
        private readonly RegistryMonitor m_OutlookDisabledItemsRegMon;

        private readonly RegistryMonitor m_WordDisabledItemsRegMon;

        private readonly RegistryMonitor m_ExcelDisabledItemsRegMon;

        private readonly RegistryMonitor m_PowerPointDisabledItemsRegMon;

        /// <summary>
        /// Stays null when Outlook reports version 15; Start, Close and Dispose all allow for that.
        /// </summary>
        private readonly RegistryMonitor m_OutlookCrashingAddinListRegMon;

        private readonly RegistryMonitor m_VisioDisabledItemsRegMon;

        private readonly RegistryMonitor m_MSProjectDisabledItemsRegMon;

        /// <summary>
        /// Watches the Click-to-Run HKLM copy of the Outlook add-in key; stays null when neither
        /// the native nor the Wow6432Node Click-to-Run Addins key exists.
        /// </summary>
        private readonly RegistryMonitor m_OutlookClickRunRegMon;

        // strOutlookAddin ==> weldaVo.Outlook.VstoAddIn.15
        // strWordAddin    ==> weldaVo.WordVstoAddIn.15
        // strExcelAddin   ==> weldaVo.ExcelVstoAddIn.15
        // strPowerPointAddin ==> weldaVo.PowerPointVstoAddIn.15
        // strVisioAddIn ==> weldaVo.VisioVstoAddIn.15
        // strMSProjectAddIn ==> weldaVo.ProjectVstoAddIn.15
        private static readonly string strOutlookAddin   = "weldaVo.Outlook.VstoAddIn.15";

        /// <summary>
        /// Each of these names is searched for, case-insensitively, inside the decoded Resiliency
        /// values to find the entry that belongs to that add-in.
        /// </summary>
        private static readonly string strWordAddin      = "weldaVo.WordVstoAddIn.15";

        private static readonly string strExcelAddin     = "weldaVo.ExcelVstoAddIn.15";

        private static readonly string strPowerPointAddin = "weldaVo.PowerPointVstoAddIn.15";

        private static readonly string strVisioAddIn = "weldaVo.VisioVstoAddIn.15";

        private static readonly string strMSProjectAddIn = "weldaVo.ProjectVstoAddIn.15";
        // strOutlookDisabledItemsRegKey ==> Software\\Microsoft\\Office\\16.0\\Outlook\\Resiliency\\DisabledItems, "version 2016"
        // strWordDisabledItemsRegKey    ==> Software\\Microsoft\\Office\\16.0\\Word\\Resiliency\\DisabledItems,    "version 2016"
        // strExcelDisabledItemsRegKey   ==> Software\\Microsoft\\Office\\16.0\\Excel\\Resiliency\\DisabledItems,   "version 2016"
        // strPowerPointDisabledItemsRegKey ==> Software\\Microsoft\\Office\\16.0\\PowerPoint\\Resiliency\\DisabledItems   "version 2016"
        // strVisioDisabledItemsRegKey ==> Software\\Microsoft\\Office\\16.0\\Visio\\Resiliency\\DisabledItems   "version 2016"
        // strProjectDisabledItemsRegKey ==> Software\\Microsoft\\Office\\16.0\\MS Project\\Resiliency\\DisabledItems   "version 2016"
        private static string strOutlookDisabledItemskey = @"Software\Microsoft\Office\16.0\Outlook\Resiliency\DisabledItems";

        /// <summary>
        /// These path fields are static and not readonly because the constructor may overwrite them
        /// with the 15.0 variants. Being static, the change is seen by every instance and by every
        /// later read, including RestoreAddInsOnStart and the change handlers.
        /// </summary>
        private static string strWordDisabledItemskey = @"Software\Microsoft\Office\16.0\Word\Resiliency\DisabledItems";

        private static string strExcelDisabledItemskey = @"Software\Microsoft\Office\16.0\Excel\Resiliency\DisabledItems";

        private static string strPowerPointDisabledItemskey = @"Software\Microsoft\Office\16.0\PowerPoint\Resiliency\DisabledItems";

        /// <summary>
        /// Always the 16.0 path; it is watched only when Outlook is not version 15.
        /// </summary>
        private static readonly string strOutlookCrashingAddinListkey = @"Software\Microsoft\Office\16.0\Outlook\Resiliency\CrashingAddinList";

        private static string strVisioDisabledItemskey = @"Software\Microsoft\Office\16.0\Visio\Resiliency\DisabledItems";

        private static string strMSProjectDisabledItemskey = @"Software\Microsoft\Office\16.0\MS Project\Resiliency\DisabledItems";

        /// <summary>
        /// Full HKLM Click-to-Run paths to the Outlook add-in key, native and Wow6432Node; the
        /// constructor decides which one the monitor watches.
        /// </summary>
        private static readonly string strClickRunOutlook = @"SOFTWARE\Microsoft\Office\ClickToRun\REGISTRY\MACHINE\Software\Microsoft\Office\Outlook\Addins\weldaVo.Outlook.VstoAddIn.15";
        private static readonly string strClickRunOutlook32 = @"SOFTWARE\Microsoft\Office\ClickToRun\REGISTRY\MACHINE\Software\Wow6432Node\Microsoft\Office\Outlook\Addins\weldaVo.Outlook.VstoAddIn.15";
        /// <summary>
        /// Set in Start from the iwReEnabledAddinOption option and read by CanReEnableAddin and
        /// PromptToReEnableAddin. Close decides what to stop from it, so it must keep a re-enabling
        /// value between Start and Close for the monitors to be stopped there.
        /// </summary>
        public EnumEnable ReEnableAddinOption { get; set; }

        /// <summary>
        /// Per-host flags set once in the constructor by ShouldMonitorAddin. False means the
        /// machine-wide LoadBehavior is something other than 3; that host is then neither repaired
        /// at start-up nor watched.
        /// </summary>
        protected bool ShouldMonitorOutlookAddin { get; set; }
        protected bool ShouldMonitorWordAddin { get; set; }
        protected bool ShouldMonitorExcelAddin { get; set; }
        protected bool ShouldMonitorPowerPointAddin { get; set; }
        protected bool ShouldMonitorVisioAddin { get; set; }
        protected bool ShouldMonitorMSProjectAddin { get; set; }

        #endregion Members

        #region ctors
        /// <summary>
        /// Resolves, per host, which Resiliency key to watch and whether to act at all. Outlook,
        /// Word, Excel and PowerPoint are detected through the HKCR CurVer default value, while
        /// Visio and Project are detected through their executable file versions.
        /// </summary>
        public WAddinEnableServiceManager() : base()
        {
            Name = "office addin enable service manager";
            // Example: a CurVer value of Outlook.Application.15 contains "15", so the 15.0
            // DisabledItems path is used and no CrashingAddinList monitor is built.
            // Outlook.Application.16 keeps the 16.0 path and gets that monitor.
            if (IsProductVersion("Outlook.Application\\CurVer", "15"))
            {
                // Overwriting the static path before the monitor is built means the monitor and
                // all later lookups use the same key.
                WAddinEnableServiceManager.UpdateStaticField(ref strOutlookDisabledItemskey, @"Software\Microsoft\Office\15.0\Outlook\Resiliency\DisabledItems");
            }
            else
            {
                m_OutlookCrashingAddinListRegMon = new RegistryMonitor(RegistryHive.CurrentUser, strOutlookCrashingAddinListkey);
            }         
            // Built only after the version decision above, so it watches the chosen key.
            m_OutlookDisabledItemsRegMon = new RegistryMonitor(RegistryHive.CurrentUser, strOutlookDisabledItemskey);

            if (IsProductVersion("Word.Application\\CurVer", "15"))
            {
                WAddinEnableServiceManager.UpdateStaticField(ref strWordDisabledItemskey, @"Software\Microsoft\Office\15.0\Word\Resiliency\DisabledItems");
            }
            // Word, Excel and PowerPoint follow the Outlook pattern but have no CrashingAddinList
            // monitor.
            m_WordDisabledItemsRegMon = new RegistryMonitor(RegistryHive.CurrentUser, strWordDisabledItemskey);

            if (IsProductVersion("Excel.Application\\CurVer", "15"))
            {
                WAddinEnableServiceManager.UpdateStaticField(ref strExcelDisabledItemskey, @"Software\Microsoft\Office\15.0\Excel\Resiliency\DisabledItems");
            }
            m_ExcelDisabledItemsRegMon = new RegistryMonitor(RegistryHive.CurrentUser, strExcelDisabledItemskey);

            if (IsProductVersion("PowerPoint.Application\\CurVer", "15"))
            {
                WAddinEnableServiceManager.UpdateStaticField(ref strPowerPointDisabledItemskey, @"Software\Microsoft\Office\15.0\PowerPoint\Resiliency\DisabledItems");
            }
            m_PowerPointDisabledItemsRegMon = new RegistryMonitor(RegistryHive.CurrentUser, strPowerPointDisabledItemskey);

            // GetAppMajorVersion returns 0 when Visio cannot be located, which keeps the 16.0
            // path.
            if (GetAppMajorVersion("visio.exe") == 15)
            {
                WAddinEnableServiceManager.UpdateStaticField(ref strVisioDisabledItemskey, @"Software\Microsoft\Office\15.0\Visio\Resiliency\DisabledItems");
            }
            m_VisioDisabledItemsRegMon = new RegistryMonitor(RegistryHive.CurrentUser, strVisioDisabledItemskey);

            if (GetAppMajorVersion("winproj.exe") == 15)
            {
                WAddinEnableServiceManager.UpdateStaticField(ref strMSProjectDisabledItemskey, @"Software\Microsoft\Office\15.0\MS Project\Resiliency\DisabledItems");
            }
            m_MSProjectDisabledItemsRegMon = new RegistryMonitor(RegistryHive.CurrentUser, strMSProjectDisabledItemskey);

            // Only tests whether the Click-to-Run Addins parent key exists, native view first; the
            // monitor itself targets the weldaVo add-in key below it.
            RegistryKey regKeyMachine = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Office\ClickToRun\REGISTRY\MACHINE\Software\Microsoft\Office\Outlook\Addins");
            // When OpenSubKey returns null, the null-conditional makes this test false without
            // throwing.
            if (regKeyMachine?.Handle != null)
            {
                // The monitored path matches the view whose Addins key was found.
                m_OutlookClickRunRegMon = new RegistryMonitor(RegistryHive.LocalMachine, strClickRunOutlook);
                regKeyMachine.Close();
            }
            else
            {
                 // Falls back to the Wow6432Node copy; if that is missing too,
                 // m_OutlookClickRunRegMon stays null and Outlook Click-to-Run is not watched.
                 regKeyMachine = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Office\ClickToRun\REGISTRY\MACHINE\Software\Wow6432Node\Microsoft\Office\Outlook\Addins");
                if (regKeyMachine?.Handle != null)
                {
                    m_OutlookClickRunRegMon = new RegistryMonitor(RegistryHive.LocalMachine, strClickRunOutlook32);
                    regKeyMachine.Close();
                }
            }
            // Computed once here; Start and Close both branch on these flags to decide which
            // monitors to wire and unwire.
            ShouldMonitorOutlookAddin = ShouldMonitorAddin(strOutlookAddinkey);
            ShouldMonitorWordAddin = ShouldMonitorAddin(strWordAddinkey);
            ShouldMonitorExcelAddin = ShouldMonitorAddin(strExcelAddinkey);
            ShouldMonitorPowerPointAddin = ShouldMonitorAddin(strPowerPointAddinkey);
            ShouldMonitorVisioAddin = ShouldMonitorAddin(strVisioAddinkey);
            ShouldMonitorMSProjectAddin = ShouldMonitorAddin(strMSProjectAddinkey);
        }

        /// <summary>
        /// Assigns through ref so the constructor can overwrite the non-readonly static path
        /// fields.
        /// </summary>
        private static void UpdateStaticField(ref string s, string v)
        {
            s = v;
        }

        #endregion ctors

        #region Static Methods
        /// <summary>
        /// Returns the major file version of an executable registered under HKLM App Paths. It
        /// returns 0 when the entry, its Path value or the file is missing, when the file has no
        /// version, or when anything throws. Example: a FileVersion of 15.0.4569.1506 yields 15.
        /// </summary>
        protected static int GetAppMajorVersion(string exeName)
        {
            int version = 0;
            try
            {
                // The Path value is treated as a folder; Path.Combine appends the exe name to form
                // the file to inspect.
                string path = RegistryHandler.GetStringValue(RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\" + exeName, "Path", "");
                if (!string.IsNullOrEmpty(path))
                {
                    path = System.IO.Path.Combine(path, exeName);
                    if (File.Exists(path))
                    {
                        string strVersion = FileVersionInfo.GetVersionInfo(path).FileVersion;
                        if (!string.IsNullOrEmpty(strVersion))
                        {
                            // System.Version accepts only two to four numeric parts; a FileVersion
                            // with extra text throws here, and the catch leaves the result at 0.
                            Version ver = new Version(strVersion);
                            version = ver.Major;
                        }
                    }
                }
            }
            catch
            {
            }
            return version;
        }

        /// <summary>
        /// Reads the default value of an HKCR key such as Word.Application\CurVer and reports
        /// whether it contains sVersionToCheck as a substring. It returns false when the key is
        /// missing or the value cannot be read.
        /// </summary>
        protected static bool IsProductVersion(string sProductVersionKey, string sVersionToCheck)
        {
            bool bIs15 = false;
            RegistryKey regKey = Registry.ClassesRoot.OpenSubKey(sProductVersionKey, false);
            if (regKey?.Handle != null)
            {
                try
                {
                    // GetValue(null) reads the key's default value; if that is absent, ToString on
                    // null throws and the catch leaves the result false.
                    string sKeyValue = regKey.GetValue(null).ToString();
                    bIs15 = (!string.IsNullOrEmpty(sKeyValue) && sKeyValue.Contains(sVersionToCheck));
                }
                catch
                {
                }

                // Runs even when reading failed, because the catch sits inside this block.
                regKey.Close();
            }

            return bIs15;
        }

        #endregion

        /// <summary>
        /// Runs once per Start, before any monitor is wired. DisabledItems cleanup happens for all
        /// six hosts regardless of the option or the monitoring flags. LoadBehavior is repaired
        /// only when re-enabling is allowed, the host is monitored, the HKCU LoadBehavior is not 3,
        /// and PromptToReEnableAddin returns true.
        /// </summary>
        private void RestoreAddInsOnStart()
        {
            RestoreFromDisabledItems(strOutlookDisabledItemskey, strOutlookAddin, strOutlookAddinkey);
            RestoreFromDisabledItems(strWordDisabledItemskey, strWordAddin, strWordAddinkey);
            RestoreFromDisabledItems(strExcelDisabledItemskey, strExcelAddin, strExcelAddinkey);
            RestoreFromDisabledItems(strPowerPointDisabledItemskey, strPowerPointAddin, strPowerPointAddinkey);
            RestoreFromDisabledItems(strVisioDisabledItemskey, strVisioAddIn, strVisioAddinkey);
            RestoreFromDisabledItems(strMSProjectDisabledItemskey, strMSProjectAddIn, strMSProjectAddinkey);

            if (CanReEnableAddin())
            {
                // Short-circuit order matters: a prompt is only sent when the value really needs
                // restoring. In notify mode the prompt call returns false, so this method writes
                // nothing and restoration rests with the command carried by the prompt.
                if (ShouldMonitorOutlookAddin && NeedRestoreValue(strOutlookAddinkey) && PromptToReEnableAddin(strOutlookAddinkey))
                {
                    Log.Info(@"re-enabled Outlook add-in on agent service startup");
                    RestoreValue(strOutlookAddinkey);
                }
                if (ShouldMonitorWordAddin && NeedRestoreValue(strWordAddinkey) && PromptToReEnableAddin(strWordAddinkey))
                {
                    Log.Info(@"re-enabled Word add-in on agent service startup");
                    RestoreValue(strWordAddinkey);
                }
                if (ShouldMonitorExcelAddin && NeedRestoreValue(strExcelAddinkey) && PromptToReEnableAddin(strExcelAddinkey))
                {
                    Log.Info(@"re-enabled Excel add-in on agent service startup");
                    RestoreValue(strExcelAddinkey);
                }
                if (ShouldMonitorPowerPointAddin && NeedRestoreValue(strPowerPointAddinkey) && PromptToReEnableAddin(strPowerPointAddinkey))
                {
                    Log.Info(@"re-enabled PowerPoint add-in on agent service startup");
                    RestoreValue(strPowerPointAddinkey);
                }
                if (ShouldMonitorVisioAddin && NeedRestoreValue(strVisioAddinkey) && PromptToReEnableAddin(strVisioAddinkey))
                {
                    Log.Info(@"re-enabled Visio add-in on agent service startup");
                    RestoreValue(strVisioAddinkey);
                }
                if (ShouldMonitorMSProjectAddin && NeedRestoreValue(strMSProjectAddinkey) && PromptToReEnableAddin(strMSProjectAddinkey))
                {
                    Log.Info(@"re-enabled Microsoft Project add-in on agent service startup");
                    RestoreValue(strMSProjectAddinkey);
                }
            }
        }

        /// <summary>
        /// True for Reenable and ReenableAndNotify; any other value, such as NotReenable, turns off
        /// both the start-up LoadBehavior repair and all monitoring.
        /// </summary>
        private bool CanReEnableAddin()
        {
            return (ReEnableAddinOption == EnumEnable.Reenable || ReEnableAddinOption == EnumEnable.ReenableAndNotify);
        }
        /// <summary>
        /// Decides from the machine-wide copy of the add-in key, checking the 64-bit view and then
        /// the 32-bit view. Returns false only when a LoadBehavior value is found and is not 3; a
        /// missing key or value, or any exception, leaves it true. Example: an HKLM LoadBehavior of
        /// 0 gives false, and no HKLM key at all gives true.
        /// </summary>
        private bool ShouldMonitorAddin(string strAddinkey)
        {
            bool bResult = true;
            try
            {
                object objLoadBehavior = null;

                using (RegistryKey hklmk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    using (RegistryKey regmachinekey = hklmk.OpenSubKey(strAddinkey, false))
                    {
                        // With a null default, GetValue returns null for an absent value, which
                        // sends the lookup on to the 32-bit view below.
                        objLoadBehavior = regmachinekey?.GetValue(strLoadBehavior, null);
                     }
                }

                // The 32-bit view is consulted only when the 64-bit view had no value, so a value
                // in the 64-bit view wins.
                if (objLoadBehavior == null)
                {
                    using (RegistryKey hklmk32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                    {
                        using (RegistryKey regmachinekey = hklmk32.OpenSubKey(strAddinkey, false))
                        {
                            objLoadBehavior = regmachinekey?.GetValue(strLoadBehavior, null);
                        }
                    }
                }
                // A non-numeric value makes Convert.ToInt32 throw, and the catch then returns
                // true.
                if (objLoadBehavior != null && Convert.ToInt32(objLoadBehavior) != 3)
                {
                    Log.Debug(string.Format("will not monitor addin, LoadBehavior: {0}, add-in key path: {1}", objLoadBehavior, strAddinkey));
                    bResult = false;
                }
            }
            catch
            {

            }
            return bResult;
        }
		///////////////////////////////////////////////////////////////////////
		public override bool Start()
		{
            // Reads the option, repairs the current state, then wires the monitors. It returns
            // Running, which is true after the first call whether or not any monitor was started.
            Log.TraceEnter();

            // Option "1" selects NotReenable and "2" selects ReenableAndNotify. "0", which is
            // returned when the option is absent, and any other value leave ReEnableAddinOption
            // unchanged.
            string sPromptOrEnableAddin = WOptionsManager.GetOptionValue(WServerMgr.Instance.Options, "common", "iwReEnabledAddinOption", "0");
            if (sPromptOrEnableAddin == "1")
            {
                ReEnableAddinOption = EnumEnable.NotReenable;
            }
            else if (sPromptOrEnableAddin == "2")
            {
                ReEnableAddinOption = EnumEnable.ReenableAndNotify;
            }
            // The Running guard makes a repeated Start a no-op, so handlers are never subscribed
            // twice.
            if (!Running)
            {
                // Repairing before the monitors start covers state that was already broken, even
                // if no further change ever arrives.
                RestoreAddInsOnStart();
                // When re-enabling is not allowed, no monitor starts, yet the manager still
                // reports Running.
                if (CanReEnableAddin())
                {
                    if (ShouldMonitorWordAddin)
                    {
                        // Each host gets two monitors, one on its add-in key and one on its
                        // DisabledItems key, with the handler subscribed before the monitor
                        // starts.
                        m_WordRegMon.RegChanged += OnRegChangedWord;
                        m_WordRegMon.Start();
                        m_WordDisabledItemsRegMon.RegChanged += OnRegChangedDisabledItemsWord;
                        m_WordDisabledItemsRegMon.Start();
                    }
                    if (ShouldMonitorExcelAddin)
                    {
                        m_ExcelRegMon.RegChanged += OnRegChangedExcel;
                        m_ExcelRegMon.Start();
                        m_ExcelDisabledItemsRegMon.RegChanged += OnRegChangedDisabledItemsExcel;
                        m_ExcelDisabledItemsRegMon.Start();
                    }
                    if (ShouldMonitorOutlookAddin)
                    {
                        m_OutlookRegMon.RegChanged += OnRegChangedOutlook;
                        m_OutlookRegMon.Start();
                        m_OutlookDisabledItemsRegMon.RegChanged += OnRegChangedDisabledItemsOutlook;
                        m_OutlookDisabledItemsRegMon.Start();
                        // This monitor and the Click-to-Run one may be null, so both are started
                        // only when present.
                        if (m_OutlookCrashingAddinListRegMon != null)
                        {
                            m_OutlookCrashingAddinListRegMon.RegChanged += OnRegChangedCrashingAddinListOutlook;
                            m_OutlookCrashingAddinListRegMon.Start();
                        }

                        if (m_OutlookClickRunRegMon != null)
                        {
                            m_OutlookClickRunRegMon.RegChanged += OnRegChangedOutlookClickRun;
                            m_OutlookClickRunRegMon.Start();
                        }
                    }
                    if (ShouldMonitorPowerPointAddin)
                    {
                        m_PowerPointRegMon.RegChanged += OnRegChangedPowerPoint;
                        m_PowerPointRegMon.Start();
                        m_PowerPointDisabledItemsRegMon.RegChanged += OnRegChangedDisabledItemsPowerPoint;
                        m_PowerPointDisabledItemsRegMon.Start();
                    }
                    if (ShouldMonitorVisioAddin)
                    {
                        m_VisioRegMon.RegChanged += OnRegChangedVisio;
                        m_VisioRegMon.Start();
                        m_VisioDisabledItemsRegMon.RegChanged += OnRegChangedDisabledItemsVisio;
                        m_VisioDisabledItemsRegMon.Start();
                    }
                    if (ShouldMonitorMSProjectAddin)
                    {
                        m_MSProjectRegMon.RegChanged += OnRegChangedMSProject;
                        m_MSProjectRegMon.Start();
                        m_MSProjectDisabledItemsRegMon.RegChanged += OnRegChangedDisabledItemsMSProject;
                        m_MSProjectDisabledItemsRegMon.Start();
                    }
                }
                Running = true;
            }
            Log.TraceExit(Running.ToString());

			return Running ; 
		}
        /////////////////////////////////////////////////////////////////////////
        protected void OnRegChangedOutlook(object sender, EventArgs e)
        {
            // Reacts to a change under the HKCU Outlook add-in key by reading LoadBehavior and, if
            // it is not 3, scheduling RestoreValue about one second later on a thread-pool thread.
            // That write changes the key again; the resulting event then reads 3 and does nothing,
            // which ends the cycle.
            RegistryKey hkcu = Registry.CurrentUser;
            if (hkcu != null)
            {
                RegistryKey currentuserkey = hkcu.OpenSubKey(strOutlookAddinkey);
                if (currentuserkey == null)
                {
                    // CreateSubKey recreates a deleted key; its returned key is not kept, so the
                    // key is reopened read-only for reading.
                    Registry.CurrentUser.CreateSubKey(strOutlookAddinkey) ;
                    currentuserkey = hkcu.OpenSubKey(strOutlookAddinkey) ;                    
                }
                int nLoadBehavior = 3;
                try
                {
                    // Convert.ToInt32(null) returns 0, so a missing value counts as disabled; only
                    // a non-numeric value throws, keeping the default 3 and leaving the key alone.
                    nLoadBehavior = Convert.ToInt32(currentuserkey.GetValue(strLoadBehavior));
                } 
                catch
                {

                }
                if (nLoadBehavior != 3)
                {
                    // In notify mode this sends the prompt and returns, so this handler itself
                    // writes nothing.
                    if (!PromptToReEnableAddin(strOutlookAddinkey))
                    {
                        return;
                    }

                    // Declaring timer first lets the callback capture it and dispose itself after
                    // firing; Timeout.Infinite as the period makes the timer fire just once.
                    System.Threading.Timer timer = null;
                    timer = new System.Threading.Timer(obj =>
                    {
                        RestoreValue(strOutlookAddinkey);
                        timer.Dispose();
                    },
                                   null, 1000, System.Threading.Timeout.Infinite);

                }
                currentuserkey.Close() ;
            }
        }

        /// <summary>
        /// Every change under Outlook's DisabledItems key triggers a rescan that removes this
        /// add-in's entry.
        /// </summary>
        protected void OnRegChangedDisabledItemsOutlook(object sender, EventArgs e)
        {
            RestoreFromDisabledItems(strOutlookDisabledItemskey, strOutlookAddin, strOutlookAddinkey);                     
        }

        /// <summary>
        /// Runs the same scan as RestoreFromDisabledItems over Outlook's CrashingAddinList key,
        /// which is watched only when Outlook is not version 15. The first value whose decoded text
        /// contains the Outlook add-in name is deleted about one second later.
        /// </summary>
        protected void OnRegChangedCrashingAddinListOutlook(object sender, EventArgs e)
        {
            RegistryKey hkcu = Registry.CurrentUser;
            bool bNeedDelete = false;
            string regname = null;
            if (hkcu != null )
            {
                RegistryKey currentuserkey = hkcu.OpenSubKey(strOutlookCrashingAddinListkey);
                if (currentuserkey != null)
                {
                    string[] valuenames = currentuserkey.GetValueNames();
                    if (valuenames == null)
                        return;

                    // After the loop, regname names the matching value only when bNeedDelete is
                    // true, because the break stops at the match; the timer callback captures it.
                    regname = string.Empty;
                    for (int i = 0; i < valuenames.Length; i++)
                    {
                        regname = valuenames[i];
                        // The cast assumes binary values; a value of another kind throws
                        // InvalidCastException.
                        byte[] orgvalue = (byte[])currentuserkey.GetValue(regname);                                                
                        // Values that are null or 12 bytes or shorter are skipped. Example: a
                        // 40-byte value leaves 28 bytes after the offset, which decode into 14
                        // UTF-16 characters that are then searched.
                        if (null != orgvalue && orgvalue.Length > 12)
                        {
                            //ignore the first 12 bytes which are .net framework specific information                            
                            byte[] realValue = new byte[orgvalue.Length - 12];
                            System.Array.Copy(orgvalue, 12, realValue, 0, orgvalue.Length - 12);
                            string value = System.Text.Encoding.Unicode.GetString(realValue);//UTF16

                            // Matching is a case-insensitive substring search, so any entry whose
                            // text mentions the add-in name anywhere counts as a match.
                            if (value.IndexOf(strOutlookAddin, StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                bNeedDelete = true;
                                break;
                            }
                        }

                    }
                    if (bNeedDelete)
                    {
                        System.Threading.Timer timer = null;
                        timer = new System.Threading.Timer(obj =>
                        {
                            DeleteDisabledItemsValue(strOutlookCrashingAddinListkey, regname, strOutlookAddinkey);
                            timer.Dispose();
                        },
                                   null, 1000, System.Threading.Timeout.Infinite);
                    }
                    currentuserkey.Close();
                }
            }
        }
        /// <summary>
        /// Reacts to a change in the Click-to-Run HKLM Outlook add-in key. When its LoadBehavior is
        /// not 3 (a missing value reads as 0), RestoreOutlookClickRunSpecialRegistryValue rewrites
        /// it about one second later. Any exception is swallowed by the outer catch.
        /// </summary>
        protected void OnRegChangedOutlookClickRun(object sender, EventArgs e)
        {
            RegistryKey hklm = Registry.LocalMachine;
            try
            {
                if (hklm != null)
                {
                    RegistryKey localmachinekey = hklm.OpenSubKey(strClickRunOutlook);
                    if (localmachinekey == null)
                    {
                        Registry.CurrentUser.CreateSubKey(strClickRunOutlook);
                        localmachinekey = hklm.OpenSubKey(strClickRunOutlook);
                    }
                    try
                    {
                        // Unlike the per-user handlers, no prompt is sent here; the write is
                        // scheduled in either re-enabling mode.
                        if (3 != Convert.ToInt32(localmachinekey.GetValue(strLoadBehavior)))
                        {
                            System.Threading.Timer timer = null;
                            timer = new System.Threading.Timer(obj =>
                            {
                                RestoreOutlookClickRunSpecialRegistryValue(strClickRunOutlook);
                                timer.Dispose();
                            },
                                           null, 1000, System.Threading.Timeout.Infinite);
                        }
                    }
                    catch
                    {

                    }
                    localmachinekey.Close();
                }
            }
            catch
            {

            }
        }
        /////////////////////////////////////////////////////////////////
        protected void OnRegChangedWord(object sender, EventArgs e)
        {
            // Same flow as OnRegChangedOutlook, applied to the HKCU Word add-in key.
            RegistryKey hkcu = Registry.CurrentUser;
            if (hkcu != null)
            {
                RegistryKey currentuserkey = hkcu.OpenSubKey(strWordAddinkey);
                if (currentuserkey == null)
                {
                    Registry.CurrentUser.CreateSubKey(strWordAddinkey);
                    currentuserkey = hkcu.OpenSubKey(strWordAddinkey);
                }
                int nLoadBehavior = 3;
                try
                {
                    // A non-numeric value keeps 3 and is ignored; a missing one reads as 0 and
                    // leads to a restore.
                    nLoadBehavior = Convert.ToInt32(currentuserkey.GetValue(strLoadBehavior));
                }
                catch
                {

                }
                if (nLoadBehavior != 3)
                {
                    if (!PromptToReEnableAddin(strWordAddinkey))
                    {
                        return;
                    }

                    // A one-shot timer that disposes itself after calling RestoreValue once.
                    System.Threading.Timer timer = null;
                    timer = new System.Threading.Timer(obj =>
                    {
                        RestoreValue(strWordAddinkey);
                        timer.Dispose();
                    },
                                   null, 1000, System.Threading.Timeout.Infinite);

                }
                currentuserkey.Close();
            }
        }

        /// <summary>
        /// Every change under Word's DisabledItems key triggers a rescan that removes this add-in's
        /// entry.
        /// </summary>
        protected void OnRegChangedDisabledItemsWord(object sender, EventArgs e)
        {
            RestoreFromDisabledItems(strWordDisabledItemskey, strWordAddin, strWordAddinkey);
        }
        ////////////////////////////////////////////////
        protected void OnRegChangedExcel(object sender, EventArgs e)
        {
            // Same flow as OnRegChangedOutlook, applied to the HKCU Excel add-in key.
            RegistryKey hkcu = Registry.CurrentUser;
            if (hkcu != null)
            {
                RegistryKey currentuserkey = hkcu.OpenSubKey(strExcelAddinkey);
                if (currentuserkey == null)
                {
                    Registry.CurrentUser.CreateSubKey(strExcelAddinkey);
                    currentuserkey = hkcu.OpenSubKey(strExcelAddinkey);
                }
                int nLoadBehavior = 3;
                try
                {
                    nLoadBehavior = Convert.ToInt32(currentuserkey.GetValue(strLoadBehavior));
                }
                catch
                {

                }
                if (nLoadBehavior != 3)
                {
                    if (!PromptToReEnableAddin(strExcelAddinkey))
                    {
                        return;
                    }

                    System.Threading.Timer timer = null;
                    timer = new System.Threading.Timer(obj =>
                    {
                        RestoreValue(strExcelAddinkey);
                        timer.Dispose();
                    },
                                   null, 1000, System.Threading.Timeout.Infinite);

                }
                currentuserkey.Close();
            }
        }

        protected void OnRegChangedDisabledItemsExcel(object sender, EventArgs e)
        {
            // Every change under Excel's DisabledItems key triggers a rescan that removes this
            // add-in's entry.
            RestoreFromDisabledItems(strExcelDisabledItemskey, strExcelAddin, strExcelAddinkey);
        }

        /////////////////////////////////////////////
        protected void OnRegChangedPowerPoint(object sender, EventArgs e)
        {
            // Same flow as OnRegChangedOutlook, applied to the HKCU PowerPoint add-in key.
            RegistryKey hkcu = Registry.CurrentUser;
            if (hkcu != null)
            {
                RegistryKey currentuserkey = hkcu.OpenSubKey(strPowerPointAddinkey);
                if (currentuserkey == null)
                {
                    Registry.CurrentUser.CreateSubKey(strPowerPointAddinkey);
                    currentuserkey = hkcu.OpenSubKey(strPowerPointAddinkey);
                }
                int nLoadBehavior = 3;
                try
                {
                    nLoadBehavior = Convert.ToInt32(currentuserkey.GetValue(strLoadBehavior));
                }
                catch
                {

                }
                if (nLoadBehavior != 3)
                {
                    if (!PromptToReEnableAddin(strPowerPointAddinkey))
                    {
                        return;
                    }

                    System.Threading.Timer timer = null;
                    timer = new System.Threading.Timer(obj =>
                    {
                        RestoreValue(strPowerPointAddinkey);
                        timer.Dispose();
                    },
                                   null, 1000, System.Threading.Timeout.Infinite);

                }
                currentuserkey.Close();
            }
        }

        protected void OnRegChangedDisabledItemsPowerPoint(object sender, EventArgs e)
        {
            // Every change under PowerPoint's DisabledItems key triggers a rescan that removes
            // this add-in's entry.
            RestoreFromDisabledItems(strPowerPointDisabledItemskey, strPowerPointAddin, strPowerPointAddinkey);
        }

        protected void OnRegChangedDisabledItemsVisio(object sender, EventArgs e)
        {
            // Every change under Visio's DisabledItems key triggers a rescan that removes this
            // add-in's entry.
            RestoreFromDisabledItems(strVisioDisabledItemskey, strVisioAddIn, strVisioAddinkey);
        }
        //////////////////////////////////////////////
        protected void OnRegChangedVisio(object sender, EventArgs e)
        {
            // Same flow as OnRegChangedOutlook, applied to the HKCU Visio add-in key.
            RegistryKey hkcu = Registry.CurrentUser;
            if (hkcu != null)
            {
                RegistryKey currentuserkey = hkcu.OpenSubKey(strVisioAddinkey);
                if (currentuserkey == null)
                {
                    Registry.CurrentUser.CreateSubKey(strVisioAddinkey);
                    currentuserkey = hkcu.OpenSubKey(strVisioAddinkey);
                }
                int nLoadBehavior = 3;
                try
                {
                    nLoadBehavior = Convert.ToInt32(currentuserkey.GetValue(strLoadBehavior));
                }
                catch
                {

                }
                if (nLoadBehavior != 3)
                {
                    if (!PromptToReEnableAddin(strVisioAddinkey))
                    {
                        return;
                    }

                    System.Threading.Timer timer = null;
                    timer = new System.Threading.Timer(obj =>
                    {
                        RestoreValue(strVisioAddinkey);
                        timer.Dispose();
                    },
                                   null, 1000, System.Threading.Timeout.Infinite);
                }
                currentuserkey.Close();
            }
        }
        /////////////////////////////////////////////////////
        protected void OnRegChangedDisabledItemsMSProject(object sender, EventArgs e)
        {
            // Every change under Project's DisabledItems key triggers a rescan that removes this
            // add-in's entry.
            RestoreFromDisabledItems(strMSProjectDisabledItemskey, strMSProjectAddIn, strMSProjectAddinkey);
        }
        protected void OnRegChangedMSProject(object sender, EventArgs e)
        {
            // Same flow as OnRegChangedOutlook, applied to the HKCU Project add-in key.
            RegistryKey hkcu = Registry.CurrentUser;
            if (hkcu != null)
            {
                RegistryKey currentuserkey = hkcu.OpenSubKey(strMSProjectAddinkey);
                if (currentuserkey == null)
                {
                    Registry.CurrentUser.CreateSubKey(strMSProjectAddinkey);
                    currentuserkey = hkcu.OpenSubKey(strMSProjectAddinkey);
                }
                int nLoadBehavior = 3;
                try
                {
                    nLoadBehavior = Convert.ToInt32(currentuserkey.GetValue(strLoadBehavior));
                }
                catch
                {

                }
                if (nLoadBehavior != 3)
                {
                    if (!PromptToReEnableAddin(strMSProjectAddinkey))
                    {
                        return;
                    }

                    System.Threading.Timer timer = null;
                    timer = new System.Threading.Timer(obj =>
                    {
                        RestoreValue(strMSProjectAddinkey);
                        timer.Dispose();
                    },
                                   null, 1000, System.Threading.Timeout.Infinite);

                }
                currentuserkey.Close();
            }
        }

        /// <summary>
        /// Returns true, meaning the caller may write LoadBehavior itself, in every mode except
        /// ReenableAndNotify. In that mode it picks a display name from the key path and sends an
        /// OK/Cancel prompt over the named pipe. The OK link carries the WAddinReenableCmd command
        /// with the escaped key path, and the method returns false whether or not the send
        /// succeeded.
        /// </summary>
        public bool PromptToReEnableAddin(string keyPath)
        {
            if (ReEnableAddinOption != EnumEnable.ReenableAndNotify)
            {
                return true;
            }

            string appName = string.Empty;
            // Substring checks run in this order and stop at the first hit; a path matching none
            // leaves appName empty, and then no prompt is sent at all.
            if (keyPath.Contains("Outlook"))
            {
                appName = "weldaVo Work Addin for Outlook";
            }
            else if (keyPath.Contains("Word"))
            {
                appName = "weldaVo Work Addin for Word";
            }
            else if (keyPath.Contains("Excel"))
            {
                appName = "weldaVo Work Addin for Excel";
            }
            else if (keyPath.Contains("PowerPoint"))
            {
                appName = "weldaVo Work Addin for PowerPoint";
            }
            else if (keyPath.Contains("Visio"))
            {
                appName = "weldaVo Work Addin for Visio";
            }
            else if (keyPath.Contains("Project"))
            {
                appName = "weldaVo Work Addin for MS Project";
            }

            if (!string.IsNullOrEmpty(appName))
            {
                var strMessageText = string.Format(LocalizableResources.IDS_ENABLE_ADDIN_QUESTION, appName);
                // Uri.EscapeDataString turns the backslashes and spaces in the key path into %5C
                // and %20, so the path travels as a single link parameter; for example, \MS
                // Project\ becomes %5CMS%20Project%5C.
                var success = WIPCClient<WIPCPromptRequest>.Send("weldaVo Work status report service pipe",
                                  new WIPCPromptRequest
                                  {
                                      MessageText = strMessageText,
                                      Buttons = WIPCPromptRequest.EResponse.Ok_Cancel,
                                      IWLOnOK = IWLink.Dummy.AppendCommand("WAddinReenableCmd").AppendParam(Uri.EscapeDataString(keyPath ?? "")).ToString(),
                                  });

                // The send result is only logged; a failed send is not retried.
                Log.Debug($"{(success ? "notified" : "failed to notify")} agent to prompt '{strMessageText}'");
            }

            return false;
        }

        /// <summary>
        /// Removes an add-in's entry from a Resiliency key under HKCU. It decodes each value from
        /// byte 12 on as UTF-16 and schedules the first value containing sAddInName for deletion
        /// one second later. Only that first match is removed per call. A missing key does nothing,
        /// and any exception, such as a non-binary value failing the byte[] cast, ends the scan
        /// silently.
        /// </summary>
        protected void RestoreFromDisabledItems(string sDisabledItemsKey, string sAddInName, string sAddInKey)
        {
            try
            {
                RegistryKey hkcu = Registry.CurrentUser;
                bool bNeedDelete = false;
                if (hkcu != null)
                {
                    RegistryKey currentuserkey = hkcu.OpenSubKey(sDisabledItemsKey);
                    if (currentuserkey != null)
                    {
                        string[] valuenames = currentuserkey.GetValueNames();
                        if (valuenames == null)
                            return;

                        string regname = string.Empty;

                        for (int i = 0; i < valuenames.Length; i++)
                        {
                            regname = valuenames[i];

                            byte[] orgvalue = (byte[])currentuserkey.GetValue(regname);

                            if (null != orgvalue && orgvalue.Length > 12)
                            {
                                //ignore the first 12 bytes which are .net framework specific information
                                byte[] realValue = new byte[orgvalue.Length - 12];
                                System.Array.Copy(orgvalue, 12, realValue, 0, orgvalue.Length - 12);
                                string value = System.Text.Encoding.Unicode.GetString(realValue);//UTF16

                                if (value.IndexOf(sAddInName, StringComparison.OrdinalIgnoreCase) >= 0)
                                {
                                    bNeedDelete = true;
                                    break;
                                }
                            }
                        }
                        // The name found at the break is passed on; the scan key was opened
                        // read-only, and the deletion later reopens it for writing.
                        if (bNeedDelete)
                        {
                            DeleteDisabledItemsAfterDelay(sDisabledItemsKey, regname, sAddInKey);
                        }
                        currentuserkey.Close();
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Schedules DeleteDisabledItemsValue once, about one second from now on a thread-pool
        /// thread; the timer disposes itself after that single call.
        /// </summary>
        private void DeleteDisabledItemsAfterDelay(string sDisabledItemsKey, string regname, string sAddInKey)
        {
            System.Threading.Timer timer = null;
            timer = new System.Threading.Timer(obj =>
            {
                DeleteDisabledItemsValue(sDisabledItemsKey, regname, sAddInKey);
                timer.Dispose();
            },
                           null, 1000, System.Threading.Timeout.Infinite);
        }

        /// <summary>
        /// Opens the HKCU add-in key for writing and sets LoadBehavior to 3 when it holds anything
        /// else, including a missing value (read as 0). It returns true and shows the re-enabled
        /// message only when it actually wrote. A missing key, a non-numeric value, or a failure to
        /// open for writing returns false.
        /// </summary>
        public bool RestoreValue(string straddin)
        {
            bool bResult = false;
            try
            {
                RegistryKey currentuserkey = Registry.CurrentUser?.OpenSubKey(straddin, true);
                if (currentuserkey != null)
                {
                    // restore the addin
                    try
                    {
                        if (3 != Convert.ToInt32(currentuserkey.GetValue(strLoadBehavior)))
                        {
                            // Passing an int makes SetValue store a DWORD.
                            currentuserkey.SetValue(strLoadBehavior, 3);
                            // The message is shown only after the write succeeded.
                            Notify(straddin);
                            bResult = true;
                        }
                    }
                    catch
                    {

                    }
                    currentuserkey.Close();
                }

            }
            catch
            {
            }
            return bResult;
        }

        /// <summary>
        /// Read-only version of RestoreValue's check: true when the HKCU key exists and its
        /// LoadBehavior is not 3, with a missing value counted as 0. False for a missing key or a
        /// non-numeric value.
        /// </summary>
        private bool NeedRestoreValue(string straddin)
        {
            bool bResult = false;
            try
            {
                RegistryKey currentuserkey = Registry.CurrentUser?.OpenSubKey(straddin);
                if (currentuserkey != null)
                {
                    // restore the addin
                    try
                    {
                        if (3 != Convert.ToInt32(currentuserkey.GetValue(strLoadBehavior)))
                        {
                            bResult = true;
                        }
                    }
                    catch
                    {

                    }
                    currentuserkey.Close();
                }
            }
            catch
            {
            }
            return bResult;
        }
        /// <summary>
        /// Writes LoadBehavior 3 into the given HKLM key when it holds another value, without
        /// showing any message. It returns false when nothing was written, including when the key
        /// is missing or opening it for writing fails; writing under HKLM needs administrative
        /// rights, and every exception is caught.
        /// </summary>
        public bool RestoreOutlookClickRunSpecialRegistryValue(string straddin)
        {
            bool bResult = false;
            RegistryKey hklm = Registry.LocalMachine;
            try
            {
                if (hklm != null)
                {
                    RegistryKey localmachinekey = hklm.OpenSubKey(straddin, true);
                    // restore the addin
                    try
                    {
                        if (3 != Convert.ToInt32(localmachinekey.GetValue(strLoadBehavior)))
                        {
                            localmachinekey.SetValue(strLoadBehavior, 3);
                            bResult = true;
                        }
                    }
                    catch
                    {

                    }
                    localmachinekey.Close();
                }

            }
            catch
            {
            }
            return bResult;
        }

        /// <summary>
        /// Deletes one named value from an HKCU key; with throwOnMissingValue false, an
        /// already-removed value causes no error. Returns true whenever the key could be opened for
        /// writing, whether or not the value existed, and false when the key is missing.
        /// </summary>
        public bool DeleteDisabledItemsValue(string strDeleteKey, string regname, string straddin)
        {
            RegistryKey hkcu = Registry.CurrentUser;
            if (hkcu != null)
            {
                RegistryKey currentuserkey = hkcu.OpenSubKey(strDeleteKey, true);
                if (currentuserkey != null)
                {
                    currentuserkey.DeleteValue(regname, false);
                    currentuserkey.Close();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Shows the add-in re-enabled message through the base class's display-message call. The
        /// display name comes from the same ordered substring checks as in PromptToReEnableAddin,
        /// and it is left empty in the message when no host matches.
        /// </summary>
        private void Notify(string keyPath)
        {
            string appName = string.Empty;
            if (keyPath.Contains("Outlook"))
            {
                appName = "weldaVo Work Addin for Outlook";
            }
            else if (keyPath.Contains("Word"))
            {
                appName = "weldaVo Work Addin for Word";
            }
            else if (keyPath.Contains("Excel"))
            {
                appName = "weldaVo Work Addin for Excel";
            }
            else if (keyPath.Contains("PowerPoint"))
            {
                appName = "weldaVo Work Addin for PowerPoint";
            }
            else if (keyPath.Contains("Visio"))
            {
                appName = "weldaVo Work Addin for Visio";
            }
            else if (keyPath.Contains("Project"))
            {
                appName = "weldaVo Work Addin for MS Project";
            }

            WServiceInfoEventArgs etmp = new WServiceInfoEventArgs()
            {
                Message = string.Format(LocalizableResources.IDS_ENABLE_ADDIN, appName)
            };

            InvokeDisplayMessage(etmp);
        }
        ///////////////////////////////////////////////////////////////////////////
        public override bool Stop()
        {
            // Stops only a running manager; it returns true once stopped, so a repeated Stop also
            // returns true.
            Log.TraceEnter();
            if(Running)
            {
                // Handlers are unwired before Running is cleared, so a later Start subscribes them
                // afresh rather than a second time.
                Close();
                Running = false;
            }
            Log.TraceExit((!Running).ToString());

            return !Running;
        }
        ///////////////////////////////////////////////////////////////////////
        internal void Close()
        {
            // Unwires and stops monitors under the same conditions Start used to start them, so
            // the option and the per-host flags must match what Start saw.
            if (CanReEnableAddin())
            {
                if (ShouldMonitorOutlookAddin)
                {
                    m_OutlookRegMon.RegChanged -= OnRegChangedOutlook;
                    m_OutlookRegMon.Stop();
                    m_OutlookDisabledItemsRegMon.RegChanged -= OnRegChangedDisabledItemsOutlook;
                    m_OutlookDisabledItemsRegMon.Stop();
                    // Null checks mirror Start, because these two monitors may never have been
                    // created.
                    if (m_OutlookCrashingAddinListRegMon != null)
                    {
                        m_OutlookCrashingAddinListRegMon.RegChanged -= OnRegChangedCrashingAddinListOutlook;
                        m_OutlookCrashingAddinListRegMon.Stop();
                    }
                    if (m_OutlookClickRunRegMon != null)
                    {
                        m_OutlookClickRunRegMon.RegChanged -= OnRegChangedOutlookClickRun;                        
                        m_OutlookClickRunRegMon.Stop();
                    }
                }
                if (ShouldMonitorWordAddin)
                {
                    m_WordRegMon.RegChanged -= OnRegChangedWord;
                    m_WordRegMon.Stop();
                    m_WordDisabledItemsRegMon.RegChanged -= OnRegChangedDisabledItemsWord;
                    m_WordDisabledItemsRegMon.Stop();
                }
                if (ShouldMonitorExcelAddin)
                {
                    m_ExcelRegMon.RegChanged -= OnRegChangedExcel;
                    m_ExcelRegMon.Stop();
                    m_ExcelDisabledItemsRegMon.RegChanged -= OnRegChangedDisabledItemsExcel;
                    m_ExcelDisabledItemsRegMon.Stop();
                }
                if (ShouldMonitorPowerPointAddin)
                {
                    m_PowerPointRegMon.RegChanged -= OnRegChangedPowerPoint;
                    m_PowerPointRegMon.Stop();
                    m_PowerPointDisabledItemsRegMon.RegChanged -= OnRegChangedDisabledItemsPowerPoint;
                    m_PowerPointDisabledItemsRegMon.Stop();
                }
                if (ShouldMonitorVisioAddin)
                {
                    m_VisioRegMon.RegChanged -= OnRegChangedVisio;
                    m_VisioRegMon.Stop();
                    m_VisioDisabledItemsRegMon.RegChanged -= OnRegChangedDisabledItemsVisio;
                    m_VisioDisabledItemsRegMon.Stop();
                }
                if (ShouldMonitorMSProjectAddin)
                {
                    m_MSProjectRegMon.RegChanged -= OnRegChangedMSProject;
                    m_MSProjectRegMon.Stop();
                    m_MSProjectDisabledItemsRegMon.RegChanged -= OnRegChangedDisabledItemsMSProject;
                    m_MSProjectDisabledItemsRegMon.Stop();
                }
            }
        }
        /////////////////////////////////////////////////////////////////////////
        protected override void Dispose(bool disposing)
        {
            // Releases all fourteen monitors whether or not they were started; SafeDispose
            // tolerates the two that may be null.
            SafeDispose(m_OutlookRegMon);
            SafeDispose(m_WordRegMon);
            SafeDispose(m_ExcelRegMon);
            SafeDispose(m_PowerPointRegMon);
            SafeDispose(m_VisioRegMon);
            SafeDispose(m_MSProjectRegMon);
            SafeDispose(m_OutlookDisabledItemsRegMon);
            SafeDispose(m_WordDisabledItemsRegMon);
            SafeDispose(m_ExcelDisabledItemsRegMon);
            SafeDispose(m_PowerPointDisabledItemsRegMon);
            SafeDispose(m_OutlookCrashingAddinListRegMon);
            SafeDispose(m_OutlookClickRunRegMon);
            SafeDispose(m_VisioDisabledItemsRegMon);
            SafeDispose(m_MSProjectDisabledItemsRegMon);
            // Base disposal runs last, after every monitor has been released.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Disposes the object if it is non-null and swallows any exception, so one failing monitor
        /// does not stop the rest of Dispose.
        /// </summary>
        private static void SafeDispose(IDisposable obj)
        {
            try
            {
                obj?.Dispose();
            }
            catch { }
        }
    }
}
