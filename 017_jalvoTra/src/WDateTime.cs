using System;
using System.Diagnostics.CodeAnalysis;

namespace jalvoTra
{
	/// <summary>
	/// Settable clock so tests can fake the time.
	/// </summary>
	[ExcludeFromCodeCoverage]
	public static class WDateTime
	{
		public static Func<DateTime> Now { get; set; } = () => { return DateTime.Now; };
	}
}
