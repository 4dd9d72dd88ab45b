using System;

namespace jalvoTra
{
	/// <summary>
	/// A running process as WProcess wraps it.
	/// </summary>
	public interface IWProcess : IDisposable
	{
		IWProcessModule MainModule { get; }
		int Id { get; }
		int SessionId { get; }
		IntPtr MainWindowHandle { get; }
		DateTime ExitTime { get; }
		int ExitCode { get; }
		string MainWindowTitle { get; }
		string ProcessName { get; }
		void Refresh();
		void Kill();
		bool WaitForExit(int milliseconds);
		void WaitForExit();
	}
}
