using System;
using System.Linq;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using weldaVo.Work.Link;
namespace weldaVo.iwlnrl
{
	public class NrlHandler : LinkHandler<WCmdLineArgs>
	{
		private const string RESOLVE_DOCUMENT_LINK_COMMAND = "weldaVo.iwCommands.WResolveDocumentLinkCmd";
		private const string METHOD_PROFILE_SEARCH = "profile.search";

		/// <summary>
		/// test hook
		/// </summary>
		public static Func<LinkHandler<WCmdLineArgs>> CreateInstance { get; set; } = () => {
			return new NrlHandler();
		};

		protected override IWCommand CreateICommand(LinkBase link, WCmdLineArgs linkInput)
		{
			IWCommand mgdCmd = null;
			// A COM ProgID takes precedence over any managed assembly or type given.
			if (!string.IsNullOrEmpty(linkInput.UnmanagedProgID))
			{
				Type comType = VelveMexType.GetTypeFromProgID(linkInput.UnmanagedProgID);
				mgdCmd = VelveMexActivator.CreateInstance(comType) as IWCommand;
				if (mgdCmd == null)
				{
					throw new InvalidCastException($"failed to create command from ProgID '{linkInput.UnmanagedProgID}'");
				}
			}
			else
			{
				var dllfile = linkInput.ManagedAssembly;
				// A relative assembly name that is not found from the working directory is looked
				// up next to this executable. UnescapeDataString turns "%20" in the code base path
				// back into spaces.
				if (!VelveMexFile.Exists(dllfile))
				{
					var codeBaseUrl = new UriBuilder(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
					dllfile = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Uri.UnescapeDataString(codeBaseUrl.Path)), dllfile);
				}
				mgdCmd = VelveMexActivator.CreateInstanceFrom(dllfile, linkInput.ManagedType)?.Unwrap() as IWCommand;
				if (mgdCmd == null)
				{
					throw new InvalidCastException($"failed to create command from '[{linkInput.ManagedAssembly}]{linkInput.ManagedType}'");
				}
			}
			return mgdCmd;
		}

		/// <summary>
		/// load nrl from link file
		/// </summary>
		protected override LinkBase ParseLink(WCmdLineArgs linkInput)
		{
			var link = LinkNrl.CreateInstance(linkInput.ProtectedByDefault);
			if (!link.Parse(linkInput.Nrl))
			{
				throw new InvalidOperationException($"invalid NRL file '{linkInput.Nrl}'");
			}

			// A /T value on the command line overrides the command chosen by the link.
			if (string.IsNullOrEmpty(linkInput.ManagedType))
			{
				linkInput.ManagedType = link.ManagedCommand;
			}

			// by default, always use latest
			if (link.AlwaysLatestVersion == 0)
			{
				link.AlwaysLatestVersion = -1;
			}

			return link;
		}

		/// <summary>
		/// PDMCLOUD-29095, add support to resolve partially parsed nrl link at runtime
		/// PDMCLOUD-26194, resolve nrl link before initialize its related command
		/// </summary>
		protected override IWContextItems CreateICommandContext(LinkBase link)
		{
			var linkNrl = link as LinkNrl;
			if (linkNrl != null && linkNrl.PartiallyParsed)
			{
				var searches = linkNrl.ProfileSearches;
				// Null and empty are both rejected.
				if (!searches?.Any() ?? true)
				{
					// not possible due to Translator implementation
					throw new MissingFieldException("missing profile search criteria");
				}
				// if partially parsed nrl is not resolved when generating, resolve it now via the nrl link on the server
				Log.Debug($"resolve partially parsed nrl link via server '{link.Server}'");
				var cmd = CreateBuiltInICommand(RESOLVE_DOCUMENT_LINK_COMMAND) as IWCommand;
				var context = VelveMexActivator.CreateInstance(typeof(WContextItems)) as IWContextItems;
				// this instructs the commmand this is not a Resolve object call.
				context.Add("weldaVo.CalledFromIwlnrl", true);
				context.Add("ApplicationName", VelveMexProcess.GetCurrentProcess().ProcessName);
				context.Add("weldaVo.Selected.ServerName", link.Server);
				context.Add("weldaVo.ResolveDocumentLinkMethod", METHOD_PROFILE_SEARCH);
				context.Add("weldaVo.DocumentProfileSearchDatabase", linkNrl.ProfileSearchDatabase);
				cmd.Initialize(context);
				foreach (var search in linkNrl.ProfileSearches)
				{
					context.Add("weldaVo.DocumentProfileSearch", search);
					// The first search that yields an object replaces the link target and ends the
					// loop. If none does, the translated target stays.
					if (cmd.Execute() == (long)EIWCmdErrorCodes.iwCmdErrOK)
					{
						var wObject = context.ObjectByName("weldaVo.SelectedWObject") as IWObject;
						if (wObject != null)
						{
							linkNrl.ReplaceLinkTarget(wObject);
							break;
						}
					}
					/// remove the item so that it would not be overwritten in the case of multiple items
					context.RemoveByName("weldaVo.DocumentProfileSearch");
				}
			}

			// The base context is built after any replacement, so the command sees the resolved
			// target.
			return base.CreateICommandContext(link);
		}
	}
}
