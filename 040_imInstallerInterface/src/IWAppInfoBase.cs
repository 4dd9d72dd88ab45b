namespace imInstallerInterface
{
	/// <summary>
	/// What names an installed product: its GUID (the Uninstall subkey), display name and folder.
	/// </summary>
	public interface IWAppInfoBase
	{
		string Guid { get; }
		string DisplayName { get; }
		string InstallLocation { get; }
	}
}
