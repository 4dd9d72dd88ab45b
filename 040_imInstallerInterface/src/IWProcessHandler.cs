namespace imInstallerInterface
{
	/// <summary>
	/// Closes the programs that run from a product's folders.
	/// </summary>
	public interface IWProcessHandler
	{
		bool CloseAnyRunningApp(string productName);
	}
}
