/*
 * Wraps machine name, user name and special-folder lookups from System.Environment in settable
 * static delegates so the values can be replaced.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace jalvoTra
{
	[ExcludeFromCodeCoverage]
	public static class WEnvironment
	{
		public static Func<string> MachineName { get; set; } = () => { return Environment.MachineName; };
		public static Func<string> UserName { get; set; } = () => { return Environment.UserName; };

		public static Func<System.Environment.SpecialFolder, string> GetFolderPath { get; set; } = (Environment.SpecialFolder folder) => { return Environment.GetFolderPath(folder); };
	}
}
