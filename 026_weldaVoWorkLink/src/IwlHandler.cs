/*
 * Runs a link either through the classic nrl.exe launcher or through the base LinkHandler
 * pipeline. When the ".nrl" open verb is associated with an executable named nrl.exe, the link's
 * managed command is checked against a prohibited list and then mapped to a legacy command name.
 * One temporary .nrl file is written per resolvable target document, and the executable is started
 * once per file with that legacy command as a switch. Commands with no legacy mapping, or a
 * non-nrl.exe association, fall back to base.Execute. Exceptions are written to both the local and
 * the cloud log and are not rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using Com.weldaVo.iwCommandUtilities;
using weldaVo.iwCommands;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using weldaVo.iwObjects;
using weldaVo.Work.RestServices.WRestResponseContracts;

namespace weldaVo.Work.Link
{
    /// <summary>
    /// Subclasses still supply ParseLink and CreateICommand; this class adds only the nrl.exe
    /// routing in front of the inherited pipeline.
    /// </summary>
    public abstract class IwlHandler<T> : LinkHandler<T> where T : class
    {
        /// <summary>
        /// Managed command names are kept fully lower-case because the link's command is
        /// lower-cased and then matched as a suffix of these names.
        /// </summary>
        private const string FILE_CHECKIN_COMMAND = "weldavo.iwcommands.wfilecheckincmd";
        private const string FILE_CHECKOUT_COMMAND = "weldavo.iwcommands.wfilecheckoutcmd";
        private const string PROTECTED_FILE_OPEN_COMMAND = "weldavo.iwcommands.wprotectedfileopencmd";
        private const string FILE_OPEN_COMMAND = "weldavo.iwcommands.wshellfileopencmd";
        private const string FILE_OPEN_READONLY_COMMAND = "weldavo.iwcommands.wfileopenreadonlycmd";
        private const string FILE_PRINT_COMMAND = "weldavo.iwcommands.wshellfileprintcmd";
        private const string FILE_DOWNLOAD_COMMAND = "weldavo.iwcommands.wfiledownloadcmd";
        private const string DOCUMENT_COMPARE_COMMAND = "weldavo.iwcommands.wdoccomparecmd";

        /// <summary>
        /// Legacy names are passed to nrl.exe as a "/name" switch, so their casing is kept as
        /// written.
        /// </summary>
        private const string LEGACY_FILE_CHECKIN_COMMAND = "iManExt.CheckinCmd";
        private const string LEGACY_FILE_CHECKOUT_COMMAND = "iManExt.CheckoutCmd";
        private const string LEGACY_PROTECTED_FILE_OPEN_COMMAND = "iManExt3.ProtectedOpenCmd";
        private const string LEGACY_FILE_OPEN_COMMAND = "iManExt3.NewOpenCmd";
        private const string LEGACY_FILE_OPEN_READONLY_COMMAND = "iManExt.OpenROCmd";
        private const string LEGACY_FILE_PRINT_COMMAND = "iManExt.PrintCmd";

        /// <summary>
        /// Keys are managed command names and values are legacy names; the setter is protected so a
        /// subclass can replace the table after this constructor runs.
        /// </summary>
        protected Dictionary<string, string> LegacyCommandMap { get; set; }
        protected List<string> ProhibitedCommands { get; set; }

        protected IwlHandler()
        {
            this.LegacyCommandMap = new Dictionary<string, string>
            {
                { FILE_CHECKIN_COMMAND, LEGACY_FILE_CHECKIN_COMMAND },
                { FILE_CHECKOUT_COMMAND, LEGACY_FILE_CHECKOUT_COMMAND },
                { PROTECTED_FILE_OPEN_COMMAND, LEGACY_PROTECTED_FILE_OPEN_COMMAND },
                { FILE_OPEN_COMMAND, LEGACY_FILE_OPEN_COMMAND },
                { FILE_OPEN_READONLY_COMMAND, LEGACY_FILE_OPEN_READONLY_COMMAND },
                { FILE_PRINT_COMMAND, LEGACY_FILE_PRINT_COMMAND }
            };
            // A link whose command suffix-matches one of these is rejected with an exception when
            // the nrl.exe route is active; it never falls back to base.Execute.
            this.ProhibitedCommands = new List<string>()
            {
                FILE_DOWNLOAD_COMMAND,
                DOCUMENT_COMPARE_COMMAND
            };
        }

        /// <summary>
        /// Convenience overload that discards the extended data returned by the three-argument
        /// Execute.
        /// </summary>
        public override long Execute(T linkInput, DateTime? dtRequestTime = default(DateTime?))
        {
            string extendedData = null;
            return Execute(linkInput, dtRequestTime, out extendedData);
        }

        /// <summary>
        /// Returns 0 when every nrl.exe launch produced a process or when the base pipeline
        /// succeeded, and -1 on rejection or caught failure.
        /// </summary>
        public override long Execute(T linkInput, DateTime? dtRequestTime, out string extendedData)
        {
            Log.TraceEnter();
            long lRet = -1;
            extendedData = null;

            try
            {
                bool bExecuted = false;
                // Looks up the executable registered for the "open" verb of the .nrl extension;
                // the routing below depends only on its file name.
                var nrlAssociatedWithWD10 = FileUtil.GetExecFileAssociatedToExtension(".nrl", "open", true);
                Log.Debug(".nrl associated exe: " + nrlAssociatedWithWD10);
                // Only the file name is compared, case-insensitively, so nrl.exe in any folder
                // enables this route.
                if (string.Compare(Path.GetFileName(nrlAssociatedWithWD10), "nrl.exe", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    Log.Debug("re-route to nrl.exe if applicable");
                    var link = ParseLink(linkInput);
                    if (link == null)
                    {
                        throw new InvalidOperationException("failed to create link object, abort");
                    }

                    // Lower-cased to match the constant names; a null command stays null, is never
                    // prohibited and never maps, so it falls through to base.Execute.
                    var managedCommand = link.ManagedCommand?.ToLowerInvariant();

                    if (IsProhibitedCommand(managedCommand))
                    {
                        throw new InvalidOperationException(
                            $"command {link.ManagedCommand} is not supported in conservative mode, abort");
                    }

                    // A null result means the command has no legacy equivalent, bExecuted stays
                    // false and base.Execute parses the link again.
                    var classicCommand = this.MapICommand2Classic(managedCommand);
                    Log.Debug($"mapped command <{managedCommand}> to classic command <{classicCommand}>");

                    if (!string.IsNullOrEmpty(classicCommand))
                    {
                        // Set before generating files so that a failure from here on is reported
                        // as an error instead of falling back to the base pipeline.
                        bExecuted = true;
                        var nrlfiles = this.GenerateNrlFiles(link);

                        // No file means none of the link's targets resolved to a document.
                        if (!nrlfiles.Any())
                        {
                            throw new InvalidOperationException("failed to generate nrl file from iwl link, abort");
                        }

                        // 0xFFFFFFFF is ASFW_ANY, which lets the launched processes bring their
                        // windows to the foreground.
                        VelveMexNativeMethods.AllowSetForegroundWindow(0xFFFFFFFF);
                        // Starts optimistic; a launch returning no process flips the result to -1,
                        // but the remaining files are still launched.
                        lRet = 0;
                        foreach (var file in nrlfiles)
                        {
                            var pinfo = VelveMexProcessStartInfo.CreateInstance();
                            pinfo.FileName = nrlAssociatedWithWD10;
                            // Example: /iManExt3.NewOpenCmd /l
                            // "C:\Temp\weldaVo\Work\abc12345.xyz.nrl"
                            pinfo.Arguments = $"/{classicCommand} /l \"{file}\"";
                            // Example: a command of "wshellfileopencmd" maps to
                            // iManExt3.NewOpenCmd, giving the arguments shown above for each
                            // generated file.
                            var proc = VelveMexProcess.StartWithStartInfo(pinfo);
                            Log.Debug($"opened nrl in process {proc?.Id}, file: {file}");
                            if (proc == null)
                                lRet = -1;
                        }
                    }
                }

                // Reached when the association is not nrl.exe or the command has no legacy
                // mapping.
                if (!bExecuted)
                {
                    lRet = base.Execute(linkInput, dtRequestTime, out extendedData);
                }
            }
            catch (Exception ex)
            {
                // Caught here so failures are logged and the caller receives a return code instead
                // of an exception.
                Log.Error("failed to handle weldaVo Iwl link", ex);
                WProdCloudLog.Error("failed to handle weldaVo Iwl link", ex);
            }

            Log.TraceExit($"return: {lRet}");
            return lRet;
        }

        /// <summary>
        /// Suffix match against each prohibited name. Example: "wdoccomparecmd" ends
        /// "weldavo.iwcommands.wdoccomparecmd" and is prohibited; a null command never is.
        /// </summary>
        private bool IsProhibitedCommand(string managedCommand)
        {
            foreach (var prohibitedCommand in this.ProhibitedCommands)
            {
                if (managedCommand != null && prohibitedCommand.EndsWith(managedCommand))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the legacy value of the first key that ends with the given command, or null.
        /// Example: "wfilecheckincmd" yields "iManExt.CheckinCmd".
        /// </summary>
        private string MapICommand2Classic(string managedCommand)
        {
            foreach (var mcommand in this.LegacyCommandMap.Keys)
            {
                if (managedCommand != null && mcommand.EndsWith(managedCommand))
                {
                    var classicCommand = LegacyCommandMap[mcommand];
                    Log.Debug($"mapped to legacy command {classicCommand}");
                    return classicCommand;
                }
            }

            return null;
        }

        /// <summary>
        /// Each target is treated as an IWObject and looked up by ID. Targets that return no
        /// document are skipped, so the array can be shorter than the target list or empty.
        /// </summary>
        private string[] GenerateNrlFiles(LinkBase link)
        {
            var nrlfiles = new List<string>();
            foreach (var obj in link.LinkTargetObjects)
            {
                var wdoc = WDocumentManager.GetPartialDocumentInfoFromID(((IWObject)obj).ID);
                if (wdoc != null)
                {
                    ((IWObject)wdoc).ServerName = link.Server;
                    // The document's server name was overwritten with the link's server just
                    // before this call, because the .nrl content written next is built from it.
                    nrlfiles.Add(this.GenerateNrlFile(link, wdoc));
                }
            }

            return nrlfiles.ToArray();
        }

        private string GenerateNrlFile(LinkBase link, IWDocument wdoc)
        {
            var nrlFile = string.Empty;

            do
            {
                // Random names under %TEMP%\weldaVo\Work are drawn until one that does not yet
                // exist is found.
                nrlFile = Path.Combine(Path.GetTempPath(), @"weldaVo\Work\", Path.GetRandomFileName() + ".nrl");
            } while (File.Exists(nrlFile));

            // Creates the folder on first use so the following write does not fail.
            FileUtil.EnsureDirectoryExists(nrlFile, true);

            // Writes two lines: the server name, then an nrtdms reference made of session server,
            // database and document number with version.
            File.WriteAllText(nrlFile,
                $"{((IWObject)wdoc).ServerName}\n!nrtdms:0:!session:{((IWObject)wdoc).ServerName}:!database:{((IWObject)wdoc).Database}:!document:{wdoc.DocNum},{wdoc.VersionNumber}:\n");

            // -1 means the link gave no preference, so no [Version] INI entry is written.
            // Otherwise Latest is "Y" for 1 and "N" for any other value.
            if (link.AlwaysLatestVersion != -1)
            {
                VelveMexNativeMethods.WritePrivateProfileString("Version", "Latest", link.AlwaysLatestVersion == 1 ? "Y" : "N", nrlFile);
            }

            return nrlFile;
        }
    }
}
