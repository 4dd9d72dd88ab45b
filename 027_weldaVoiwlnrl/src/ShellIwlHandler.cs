/*
 * Turns IWL link command-line arguments into a parsed link and the command object that runs it.
 * ParseLink validates the link text and can overwrite the managed type on the shared WCmdLineArgs.
 * CreateICommand then builds the command either from a COM ProgID or from a managed assembly and
 * type. Both methods throw instead of returning null.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using weldaVo.Work.Link;

namespace weldaVo.iwlnrl
{
    public class ShellIwlHandler : IwlHandler<WCmdLineArgs>
    {
        public ShellIwlHandler() : base() { }

        /// <summary>
        /// A managed command named in the link replaces linkInput.ManagedType. That replacement
        /// only affects CreateICommand if this method runs first on the same linkInput.
        /// </summary>
        protected override LinkBase ParseLink(WCmdLineArgs linkInput)
        {
            var link = LinkIwl.CreateInstance(linkInput.ProtectedByDefault) as LinkIwl;
            if (!link.Parse(linkInput.Iwl))
            {
                throw new InvalidOperationException($"invalid IWL link '{linkInput.Iwl}'");
            }

            if (!string.IsNullOrEmpty(link.ManagedCommand))
            {
                linkInput.ManagedType = link.ManagedCommand;
            }

            if (link.AlwaysLatestVersion == 0)
            {
                link.AlwaysLatestVersion = -1;
            }

            return link;
        }

        /// <summary>
        /// A non-empty UnmanagedProgID takes precedence, and ManagedAssembly and ManagedType are
        /// then ignored. Either path throws InvalidCastException when the created object is not an
        /// IWCommand.
        /// </summary>
        protected override IWCommand CreateICommand(LinkBase link, WCmdLineArgs linkInput)
        {
            Log.TraceEnter();
            IWCommand command = null;

            if (!string.IsNullOrEmpty(linkInput.UnmanagedProgID))
            {
                Type type = VelveMexType.GetTypeFromProgID(linkInput.UnmanagedProgID);
                command = VelveMexActivator.CreateInstance(type) as IWCommand;

                if (command == null)
                {
                    Log.Warn("The COM command is null. Throw an exeption");
                    throw new InvalidCastException($"failed to create command from ProgID '{linkInput.UnmanagedProgID}'");
                }
            }
            else
            {
                string assemblyPath = linkInput.ManagedAssembly;
                Log.Debug($"The current folder is: '{Directory.GetCurrentDirectory()}', the assembly '{assemblyPath}' exists: {VelveMexFile.Exists(assemblyPath)}");

                if (!VelveMexFile.Exists(assemblyPath))
                {
                    // fall back to the folder where the link handler binary is located
                    var installerPath = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                    // CodeBase is a URI, so its path is unescaped ("%20" becomes a space) before
                    // the directory is taken. If assemblyPath is already absolute, Path.Combine
                    // returns it unchanged.
                    assemblyPath = Path.Combine(Path.GetDirectoryName(Uri.UnescapeDataString(installerPath.Path)), assemblyPath);
                    Log.Debug("The assemply path: " + assemblyPath);
                }
                command = VelveMexActivator.CreateInstanceFromCurrentDirectory(assemblyPath, linkInput.ManagedType)?.Unwrap() as IWCommand;

                if (command == null)
                {
                    Log.Warn("The command is null. Throw an exeption");
                    throw new InvalidCastException($"failed to create command from '[{linkInput.ManagedAssembly}]{linkInput.ManagedType}'");
                }
            }

            Log.TraceExit();
            return command;
        }

        /// <summary>
        /// Replaceable factory for the handler used for shell command-line links.
        /// </summary>
        public static Func<LinkHandler<WCmdLineArgs>> CreateInstance { get; set; } = () => new ShellIwlHandler();
    }
}
