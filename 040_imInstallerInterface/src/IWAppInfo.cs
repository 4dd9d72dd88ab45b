namespace imInstallerInterface
{
	/// <summary>
	/// An installed product as its Uninstall registry entry describes it.
	/// </summary>
	public interface IWAppInfo : IWAppInfoBase
	{
		string UninstallString { get; }
		string BundleCachePath { get; }
		bool IsInstallShield { get; }
		bool IsBundle { get; }
		bool IsSxSBundle { get; }
	}
}
