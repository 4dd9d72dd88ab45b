using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
namespace weldaVo.iwlnrl
{
	/// <summary>
	/// PDFS-45985, support non HiDPI aware watchers
	/// weldaVo.iwlnrl.NativeMethods class
	/// </summary>
	[SuppressMessage("Microsoft.Security", "CA5122:PInvokesShouldNotBeSafeCriticalFxCopRule",
		Justification = "ignored")]
	[ExcludeFromCodeCoverage]
	internal sealed
	class NativeMethods
	{
		/// <summary>
		/// Shcore.dll exists only on newer Windows. WProgram.Execute catches the load failure and
		/// continues.
		/// </summary>
		[DllImport("Shcore.dll")]
		internal static extern int SetProcessDpiAwareness(PROCESS_DPI_AWARENESS value);

		/// <summary>
		/// The values match the Windows PROCESS_DPI_AWARENESS constants and must not be renumbered.
		/// </summary>
		internal enum PROCESS_DPI_AWARENESS
		{
			PROCESS_DPI_UNAWARE = 0,
			PROCESS_SYSTEM_DPI_AWARE = 1,
			PROCESS_PER_MONITOR_DPI_AWARE = 2
		}

		// prevent instantiation of static helper class
		private NativeMethods() { }
	}
}
