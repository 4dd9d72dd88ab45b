/*
 * Holds a settable delegate that wraps the native DPI awareness call so tests can replace it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
namespace weldaVo.iwlnrl
{
	/// <summary>
	/// test hooks for native methods
	/// </summary>
	[ExcludeFromCodeCoverage]
	internal sealed class StaticMethods
	{
		/// <summary>
		/// WProgram.Execute calls this with system DPI awareness and publishes any exception as a
		/// warning.
		/// </summary>
		internal static Func<NativeMethods.PROCESS_DPI_AWARENESS, int> SetProcessDpiAwareness { get; set; } = (NativeMethods.PROCESS_DPI_AWARENESS value) => {
			return NativeMethods.SetProcessDpiAwareness(value);
		};
	}
}
