/*
 * Exposes file exists, move, copy, delete, open and read-all-text as replaceable static delegates
 * whose defaults call System.IO.File, with opened streams handed back through
 * WorkFileStream.CreateInstance.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace jalvoTra
{
	[ExcludeFromCodeCoverage]
	public static class VelveMexFile
	{
		/// <summary>
		/// Null or empty paths return false before File.Exists is reached.
		/// </summary>
		public static Func<string, bool> Exists { get; set; } = (filePath) => { return !string.IsNullOrEmpty(filePath) && File.Exists(filePath); };
		public static Action<string, string> Move { get; set; } = (sourceFileName, destFileName) => { File.Move(sourceFileName, destFileName); };
		/// <summary>
		/// The overwrite flag is passed straight through; VelveMexFileOp.Copy always sets it to
		/// true.
		/// </summary>
		public static Action<string, string, bool> Copy { get; set; } = (sourceFileName, destFileName, overwrite) => { File.Copy(sourceFileName, destFileName, overwrite); };

		public static Action<string> Delete { get; set; } = (path) => { File.Delete(path); };
		public static Func<string, FileMode, FileAccess, FileShare, IfVelveMexFileStream> Open { get; set; } = (path, mode, access, share) => {
			return WorkFileStream.CreateInstance(File.Open(path, mode, access, share));
		};

		public static Func<string, string> ReadAllText { get; set; } = (path) => { return File.ReadAllText(path); };
	}
}
