/*
 * Provides the generic link pipeline for any input type T. A subclass parses the input into a
 * LinkBase and creates the command. Execute initialises the server manager, lets the link repair
 * and verify its server, and checks the requesting user. It then builds the command's context,
 * runs the command under a popup monitor and, on success for document links, posts the document
 * reference to running desktop windows. Logoff loads a built-in logout command from iwCommands.dll
 * beside this assembly. Failures are logged and turned into a -1 return code instead of
 * exceptions.
 */
using System;
using System.Reflection;
using Com.weldaVo.iwCommandUtilities;
using weldaVo.Common.Properties;
using weldaVo.iwCommands;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using weldaVo.iwObjects;

namespace weldaVo.Work.Link
{
    public abstract partial class LinkHandler<T> where T : class
    {
        /// <summary>
        /// Resolved relative to the folder of the executing assembly by CreateBuiltInICommand.
        /// </summary>
        protected const string DEFAULT_COMMAND_ASSEMBLY = "iwCommands.dll";
        /// <summary>
        /// Type name passed to CreateBuiltInICommand by Logoff.
        /// </summary>
        protected const string LOGOUT_COMMAND = "weldaVo.iwCommands.WLogoutCmd";
        protected const string GET_AVAILABLE_SERVERS_COMMAND = "weldaVo.iwCommands.WGetAvailableServers";

        protected LinkHandler()
        {
        }

        #region Execute Link and Create Command Context
        /// <summary>
        /// Entry point for the iWLink Framework to process a link.
        /// </summary>
        /// <param name="linkInput">link input; it can be a uri-string, commandline-string or an AppLink-App object</param>
        /// <param name="dtRequestTime">the time when the link request is requested (for benchmark purpose)</param>
        /// <returns>an output code. 0: success; otherwise failure.</returns>
        public virtual long Execute(T linkInput, DateTime? dtRequestTime = null)
        {
            string dummy = null;
            return Execute(linkInput, dtRequestTime, out dummy);
        }

        /// <summary>
        /// Entry point for the iWLink Framework to process a link.
        /// </summary>
        /// <param name="linkInput">link input; it can be a uri-string, commandline-string or an AppLink-App object</param>
        /// <param name="dtRequestTime">the time when the link request is requested (for benchmark purpose)</param>
        /// <param name="extendedData">The optionaly return extended feed back data - will be null if unspecified.</param>
        /// <returns>an output code. 0: success; otherwise failure.</returns>
        public virtual long Execute(T linkInput, DateTime? dtRequestTime, out string extendedData)
        {
            Log.TraceEnter();
            // Stays -1 unless the command itself runs and returns a code.
            long lRet = -1;
            extendedData = null;

            try
            {
                var link = ParseLink(linkInput);
                var iCmd = CreateICommand(link, linkInput);
                // Runs before the repair and verification steps below, which query
                // WServerMgr.InstanceEx.
                InitServerManager();

                link.RepairServerName();

                link.RepairServerExtensionId();

                // An unknown target is reported to the agent as a failed Open activity with a
                // localized message, and the command is never initialised or run.
                if (!link.VerifyServerOrDatabaseIsKnown())
                {
                    Log.Info("iwl request rejected - unknown server and unknown database");
                    var msg = string.Format(LocalizableResources.IDS_UNKNOWN_SERVER_MSG, link.Server);
                    var errorDetailsColl = new WIPCActivityErrorDetail[1];
                    errorDetailsColl[0] = new WIPCActivityErrorDetail { ErrorDescription = msg };
                    WAgentCommunicator.ActivityError(WIPCActivityType.Open, msg, errorDetailsColl);
                    return lRet;
                }

                // validate request user is same as the login user
                ValidateRequestUser(link);

                var context = CreateICommandContext(link);

                if (dtRequestTime.HasValue)
                {
                    // The request time is added only when the caller supplied one, so commands
                    // must treat it as optional.
                    context.Add("weldaVo.RequestTime", dtRequestTime);
                }

                // Options are assigned before Initialize so the command sees them while reading
                // the context.
                iCmd.Options = LoadOptions();
                iCmd.Initialize(context);

                // The popup monitor runs only for the duration of the command's Execute call.
                var monitor = WPopupMonitor.CreateInstance();
                monitor.Start();
                lRet = iCmd.Execute();
                monitor.Stop();

                // Post-run notification is limited to successful runs on document links; folder
                // and unknown targets skip it.
                if (lRet == 0
                    && link.LinkTarget == LinkBase.ELinkTargetType.Document)
                {
                    NotifyClientPostExec(context, link.Server);
                }

                // Commands return extra data by storing a string under this key; anything else
                // yields null.
                extendedData = context.ObjectByName("weldaVo.ExtendedData") as string;
            }
            catch (Exception ex)
            {
                Log.Error("failed to handle weldaVo link", ex);
                WProdCloudLog.Error("failed to handle weldaVo Iwl link", ex);
            }

            Log.TraceExit($"return: {lRet}");
            return lRet;
        }

        protected abstract LinkBase ParseLink(T linkInput);

        protected abstract IWCommand CreateICommand(LinkBase link, T linkInput);

        /// <summary>
        /// Builds the context items a command reads. These cover the selection, the server name,
        /// the version-prompt settings and the link's custom properties, which are nested as their
        /// own context items object under a single key.
        /// </summary>
        protected virtual IWContextItems CreateICommandContext(LinkBase link)
        {
            // Create the context items object
            var contexts = VelveMexActivator.CreateInstance(typeof(WContextItems)) as IWContextItems;
            var customProperties = VelveMexActivator.CreateInstance(typeof(WContextItems)) as IWContextItems;

            contexts.Add("weldaVo.CalledFromIwlnrl", true);
             
            // True when exactly one target object or exactly one file path was given.
            contexts.Add("weldaVo.SingleSelection", link.LinkTargetObjects?.Count == 1 || link.FilePathContracts?.Length == 1);
            if (link.LinkTargetObjects.Count > 0)
                contexts.Add("weldaVo.SelectedWObjects", link.LinkTargetObjects);
            if (link.FilePathContracts != null)
                contexts.Add("weldaVo.SelectedPaths", link.FilePathContracts);

            contexts.Add("ApplicationName", VelveMexProcess.GetCurrentProcess().ProcessName);
            contexts.Add("weldaVo.Selected.ServerName", link.Server);

            // Example: 1 gives latest version with prompts suppressed, 0 gives not-latest with
            // prompts suppressed, and -1 or any other value leaves prompts enabled.
            switch (link.AlwaysLatestVersion)
            {
                case 0:
                    // FALSE
                    contexts.Add("weldaVo.AlwaysLatestVersion", false);
                    contexts.Add("weldaVo.NoVersionPrompts", true); // suppress version prompt dialog
                    break;
                case 1:
                    // TRUE
                    contexts.Add("weldaVo.AlwaysLatestVersion", true);
                    contexts.Add("weldaVo.NoVersionPrompts", true); // suppress version prompt dialog
                    break;
                default:
                    contexts.Add("weldaVo.AlwaysLatestVersion", false);
                    contexts.Add("weldaVo.NoVersionPrompts", false); // do not suppress version prompt dialog
                    break;
            }

            foreach (var kvp in link.CustomProperties)
            {
                customProperties.Add(kvp.Key, kvp.Value);
            }
            contexts.Add("weldaVo.Command.CustomProperties", customProperties);

            return contexts;
        }

        /// <summary>
        /// The check is skipped when the link names no user, when its server is unknown, or when
        /// that server has no logged-in user. Otherwise the IDs must match, ignoring case.
        /// </summary>
        private void ValidateRequestUser(LinkBase link)
        {
            if (string.IsNullOrEmpty(link.RequestUserId))
            {
                return;
            }

            var server = WServerMgr.InstanceEx.GetServerByServerName(link.Server);
            if (server == null)
            {
                return;
            }

            if (!string.IsNullOrEmpty(server.LoginUserID)
                && !server.LoginUserID.Equals(link.RequestUserId, StringComparison.InvariantCultureIgnoreCase))
            {
                throw new InvalidOperationException("request user id " + link.RequestUserId
                                                     + " does not match registered user id " + server.LoginUserID);
            }
        }

        /// <summary>
        /// Notifies for each selected object. If there is no selection, it falls back to the
        /// document the command stored under "weldaVo.UpdatedDocument".
        /// </summary>
        protected virtual void NotifyClientPostExec(IWContextItems ctx, string server)
        {
            // Selected objects that are not documents become null through the cast and are ignored
            // by NotifyClient.
            var selectedObjs = ctx.ObjectByName("weldaVo.SelectedWObjects") as IWObjects;
            if (selectedObjs != null)
            {
                foreach (IWObject obj in selectedObjs)
                {
                    NotifyClient(obj as IWDocument, server);
                }
            }
            else
            {
                var doc = ctx.ObjectByName("weldaVo.UpdatedDocument");
                if (doc != null)
                {
                    this.NotifyClient(doc as IWDocument, server);
                }
            }
        }

        /// <summary>
        /// Subclasses can override this to give the command a different options set.
        /// </summary>
        protected virtual IWOptions LoadOptions()
        {
            return WServerMgr.Instance.Options;
        }

        #endregion

        /// <summary>
        /// Any failure, including a missing or wrong-typed command, is published to the cloud log
        /// and not rethrown.
        /// </summary>
        public virtual void Logoff()
        {
            Log.TraceEnter();
            try
            {
                // The cast yields null when the created object is not a WLogoutCmd, which is then
                // reported as a failure to create the command.
                var cmd = CreateBuiltInICommand(LOGOUT_COMMAND) as WLogoutCmd;
                if (cmd == null)
                {
                    throw new System.DllNotFoundException($"failed to create command {LOGOUT_COMMAND}");
                }

                cmd.Execute();
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Unknown, ex, "Logoff");
            }
            Log.TraceExit();
        }

        /// <summary>
        /// The CodeBase URI is turned into an unescaped local path, so a folder with spaces still
        /// resolves. The instance is created from that assembly file by type name and unwrapped
        /// from its object handle.
        /// </summary>
        protected virtual object CreateBuiltInICommand(string cmdType)
        {
            var codeBase = Assembly.GetExecutingAssembly().CodeBase;
            var uri = new UriBuilder(codeBase);
            string sPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path)),
                DEFAULT_COMMAND_ASSEMBLY);

            if (!VelveMexFile.Exists(sPath))
            {
                throw new System.DllNotFoundException("missing assembly " + sPath + ".");
            }

            return VelveMexActivator.CreateInstanceFrom(sPath, cmdType).Unwrap();
        }

        /// <summary>
        /// Posts an nrtdms reference for the document to each running desktop window found by class
        /// name. A null document or empty server sends nothing.
        /// </summary>
        protected virtual void NotifyClient(IWDocument wdoc, string server)
        {
            if (wdoc == null || string.IsNullOrEmpty(server))
            {
                return; //version compare senario is possible
            }

            var nrtLink = $"!nrtdms:0:!session:{server}:!database:{((IWObject)wdoc).Database}:!document:{wdoc.DocNum},{wdoc.VersionNumber}:";

            // send Windows message to weldaVo Desktop
            const uint WM_WELDAVO_FILE_OPEN = 0x0401;

#pragma warning disable CS0618 // Type or member is obsolete
            // FindWindow returns zero when no window of that class exists, and then that target is
            // skipped.
            var hNextlabIWindow = StaticMethods.FindWindow("NRTWindow", null);

            if (hNextlabIWindow != IntPtr.Zero)
            {
                // The reference travels as a global atom in lParam. If PostMessage fails the atom
                // is deleted here because no receiver will; on success it is left for the
                // receiver.
                var handle = StaticMethods.GlobalAddAtom(nrtLink);
                if (!StaticMethods.PostMessage(hNextlabIWindow, WM_WELDAVO_FILE_OPEN, IntPtr.Zero, (IntPtr)handle))
                {
                    StaticMethods.GlobalDeleteAtom(handle);
                }
            }

            // Notify classic desktop
            hNextlabIWindow = StaticMethods.FindWindow("WeldaVoWndClass", null);
            // The same reference is posted separately to the classic desktop window, so both
            // clients can be notified in one call.
            if (hNextlabIWindow != IntPtr.Zero)
            {
                var handle = StaticMethods.GlobalAddAtom(nrtLink);
                if (!StaticMethods.PostMessage(hNextlabIWindow, WM_WELDAVO_FILE_OPEN, IntPtr.Zero, (IntPtr)handle))
                {
                    StaticMethods.GlobalDeleteAtom(handle);
                }
            }
#pragma warning restore CS0618 // Type or member is obsolete
        }
    }
}
