/*
 * Routes directory checks, deletion and creation through settable static delegates that default to
 * System.IO.Directory, so they can be swapped out; CreateDirectory returns the new folder wrapped
 * in WorkDirectoryInfo.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace jalvoTra
{
    [ExcludeFromCodeCoverage]
    public static class VelveMexDirectory
	{
		public static Func<string, bool> Exists { get; set; } = (path) => { return !string.IsNullOrEmpty(path) && Directory.Exists(path); };
		public static Action<string> Delete { get; set; } = (path) => { Directory.Delete(path); };
		public static Action<string> RecursiveDelete { get; set; } = (path) => { Directory.Delete(path, true); };
		public static Func<string, IfVelveMexDirectoryInfo> CreateDirectory { get; set; } = (path) => { return new WorkDirectoryInfo(Directory.CreateDirectory(path)); };
	}
}
