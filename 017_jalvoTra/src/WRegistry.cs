using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Win32;

namespace jalvoTra
{
	/// <summary>
	/// Settable registry roots so tests can point lookups at other keys.
	/// </summary>
	[ExcludeFromCodeCoverage]
	public static class WRegistry
	{
		public static Func<RegistryKey> LocalMachine { get; set; } = () => { return Registry.LocalMachine; };
	}

	/// <summary>
	/// Settable base-key opening for a given registry view (32 or 64 bit).
	/// </summary>
	[ExcludeFromCodeCoverage]
	public static class WRegistryKey
	{
		public static Func<RegistryHive, RegistryView, RegistryKey> OpenBaseKey { get; set; } = (hive, view) => { return RegistryKey.OpenBaseKey(hive, view); };
	}
}
