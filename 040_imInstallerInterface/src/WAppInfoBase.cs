using System;

namespace imInstallerInterface
{
	/// <summary>
	/// A product named on the command line: any of GUID, name and folder may be empty.
	/// </summary>
	public class WAppInfoBase : IWAppInfoBase
	{
		public string Guid { get; protected set; }
		public string DisplayName { get; protected set; }
		public string InstallLocation { get; protected set; }

		protected WAppInfoBase(string guid, string displayName, string installLocation)
		{
			Guid = guid;
			DisplayName = displayName;
			InstallLocation = installLocation;
		}

		public static Func<string, string, string, IWAppInfoBase> CreateInstance { get; set; } = (guid, name, location) => new WAppInfoBase(guid, name, location);
	}
}
