using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

namespace jalvoTra
{
	/// <summary>
	/// Settable sleep so tests can run polling loops without waiting.
	/// </summary>
	[ExcludeFromCodeCoverage]
	public static class VelveMexThread
	{
		public static Action<int> Sleep { get; set; } = (millisecondsTimeout) => { Thread.Sleep(millisecondsTimeout); };
	}
}
