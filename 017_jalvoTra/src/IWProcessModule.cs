namespace jalvoTra
{
	/// <summary>
	/// A process module as WProcessModule wraps it: only its file name.
	/// </summary>
	public interface IWProcessModule
	{
		string FileName { get; }
	}
}
