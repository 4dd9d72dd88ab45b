/*
 * Builds a random .tmp path inside the system temp folder; unlike Path.GetTempFileName, no file is
 * created.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace jalvoTra
{
    [ExcludeFromCodeCoverage]
    public static class VelveMexPath
	{
		public static Func<string> GetTempFileName { get; set; } = () => {return Path.Combine(Path.GetTempPath(), string.Concat(Path.GetRandomFileName(), ".tmp")); };
	}
}
