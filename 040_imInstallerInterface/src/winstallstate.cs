namespace imInstallerInterface
{
	/// <summary>
	/// The installer action a log file belongs to.
	/// </summary>
	public enum winstallstate
	{
		uninstall,
		cleanup,
	}
}
