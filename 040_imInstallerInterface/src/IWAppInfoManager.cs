namespace imInstallerInterface
{
	/// <summary>
	/// The product an installer UI acts on, handed to the uninstall handler by its caller.
	/// </summary>
	public interface IWAppInfoManager
	{
		bool RequestUninstall { get; set; }

		/// <summary>
		/// True when the caller chose the log file, which is then left as it is.
		/// </summary>
		bool CustomLog { get; }

		string ProductName { get; }

		IWAppInfo GetCurrentProduct();

		IWAppInfo GetCurrentBundle();

		/// <summary>
		/// The package (bundle) that depends on appInfo, or null.
		/// </summary>
		IWAppInfo GetDependentPackage(IWAppInfo appInfo);
	}
}
