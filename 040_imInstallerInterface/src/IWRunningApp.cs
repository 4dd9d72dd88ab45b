namespace imInstallerInterface
{
	/// <summary>
	/// A running program and the product folder it runs from (empty when unknown).
	/// </summary>
	public interface IWRunningApp
	{
		string Name { get; }
		string RunningLocation { get; }
	}
}
