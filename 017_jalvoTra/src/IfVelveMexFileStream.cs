namespace jalvoTra
{
	/// <summary>
	/// An open file as WorkFileStream wraps it.
	/// </summary>
	public interface IfVelveMexFileStream
	{
		void Close();
	}
}
