using System;
using weldaVo.Utilities;
namespace weldaVo.iwlnrl
{
	public class WCmdLineArgs
	{
		protected const string DEFAULT_COMMAND_ASSEMBLY = "iwCommands.dll";
		protected const string DEFAULT_COMMAND_NAMESPACE = "weldaVo.iwCommands";
		public WCmdLineArgs()
		{
			ManagedAssembly = DEFAULT_COMMAND_ASSEMBLY;
			// Links open protected unless /EDIT is given.
			ProtectedByDefault = true;
		}

		public virtual bool Parse(string[] args)
		{
			for (int index = 0; index < args.Length; ++index)
			{
				// Flags match in any case. A flag that takes a value consumes the next argument,
				// and a repeated flag keeps its last value.
				string actualValue = args[index].ToUpperInvariant();
				if (actualValue == "/A")
				{
					// assembly
					index = index + 1;
					if (index == args.Length)
					{
						Log.Error("missing assembly in command line arguments, abort");
						return false;
					}
					ManagedAssembly = args[index].Trim();
					// by default, add dll
					if (!ManagedAssembly.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) &&
						!ManagedAssembly.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
					{
						// Appends ".dll" when no extension is given, so "/A iwCommands" becomes
						// "iwCommands.dll".
						ManagedAssembly = ManagedAssembly.Insert(ManagedAssembly.Length, ".dll");
					}
				}
				else if (actualValue == "/T")
				{
					// type
					index = index + 1;
					if (index == args.Length)
					{
						Log.Error("missing command in command line arguments, abort");
						return false;
					}
					ManagedType = args[index].Trim();
				}
				else if (actualValue == "/COM")
				{
					// COM prog id
					index = index + 1;
					if (index == args.Length)
					{
						Log.Error("missing prog id in command line arguments, abort");
						return false;
					}
					UnmanagedProgID = args[index].Trim();
				}
				else if (actualValue == "/F")
				{
					// NRL file name
					index = index + 1;
					if (index == args.Length)
					{
						Log.Error("missing nrl file name in command line arguments, abort");
						return false;
					}
					Nrl = args[index].Trim();
				}
				else if (actualValue == "/L")
				{
					// iWL link, this is used when a shell handler is in place, which does not use nrl files
					index = index + 1;
					if (index == args.Length)
					{
						Log.Error("missing iwl link in command line arguments, abort");
						return false;
					}
					Iwl = args[index].Trim();
				}
				else if (actualValue == "/EDIT")
				{
					// authorized use case
					ProtectedByDefault = false;
				}
				else if (actualValue == "/DEBUGGER")
				{
					// support to pop up a debugger to bound to iwlnrl
					Debugger = true;
				}
				else
				{
					Log.Debug(String.Format("unsupported iwlnrl command line argument ({0}), ignored.", args[index]));
				}
			} // for
			// Exactly one of /F and /L must be present.
			if (!string.IsNullOrEmpty(Nrl))
			{
				// Nrl is not empty, make sure Iwl is not empty
				if (!string.IsNullOrEmpty(Iwl))
				{
					Log.Error("command line arguments contain both iwl and nrl input, not supported");
					return false;
				}
			}
			else if (string.IsNullOrEmpty(Iwl))
			{
				Log.Error("command line arguments contain neither iwl nor nrl");
				return false;
			}
			// support .NET only. Ensure .NET command starts with weldaVo.iwCommands namespace
			if (string.Compare(ManagedAssembly, DEFAULT_COMMAND_ASSEMBLY, StringComparison.OrdinalIgnoreCase) == 0 &&
				!string.IsNullOrEmpty(ManagedType) &&
				!ManagedType.StartsWith(DEFAULT_COMMAND_NAMESPACE, StringComparison.InvariantCultureIgnoreCase))
			{
				ManagedType = DEFAULT_COMMAND_NAMESPACE + "." + ManagedType;
			}
			return true;
		}

		public virtual string ManagedAssembly { get; set; }
		public virtual string ManagedType { get; set; }
		public virtual string Nrl { get; protected set; }
		public virtual string Iwl { get; protected set; }
		/// <summary>
		/// DMS COM ProgID to instantiate it
		/// PDFS-109353, Support COM command controlled by NRL link
		/// </summary>
		public virtual string UnmanagedProgID { get; set; }
		public virtual bool ProtectedByDefault { get; set; }
		public virtual bool Debugger { get; set; }
	}
}
