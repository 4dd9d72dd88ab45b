using System.Diagnostics;

namespace jalvoTra
{
	/// <summary>
	/// Start settings of a process as WProcessStartInfo holds them; Object is the ProcessStartInfo
	/// handed to Process.Start.
	/// </summary>
	public interface IWProcessStartInfo
	{
		string Arguments { get; set; }
		bool UseShellExecute { get; set; }
		string FileName { get; set; }
		string Verb { get; set; }
		ProcessStartInfo Object { get; }
	}
}
