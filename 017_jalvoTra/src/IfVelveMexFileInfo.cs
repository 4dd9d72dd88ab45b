namespace jalvoTra
{
	/// <summary>
	/// A file as WorkFileInfo wraps it; values stay as last read until Refresh is called.
	/// </summary>
	public interface IfVelveMexFileInfo
	{
		string Name { get; }
		string FullName { get; }
		long Length { get; }
		bool Exists { get; }
		void Refresh();
	}
}
