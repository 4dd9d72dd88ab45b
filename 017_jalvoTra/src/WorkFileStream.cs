using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace jalvoTra
{
	/// <summary>
	/// Wraps a FileStream; Open can be swapped in tests to fake locked or missing files.
	/// </summary>
	[ExcludeFromCodeCoverage]
	public class WorkFileStream : IfVelveMexFileStream
	{
		private FileStream FileStream { get; set; }
		public WorkFileStream(FileStream fs) { this.FileStream = fs; }

		public void Close()
		{
			this.FileStream.Close();
		}

		public static Func<FileStream, IfVelveMexFileStream> CreateInstance { get; set; } = (fs) => { return new WorkFileStream(fs); };

		public static Func<string, FileMode, FileAccess, FileShare, IfVelveMexFileStream> Open { get; set; } = (path, mode, access, share) =>
		{
			return CreateInstance(File.Open(path, mode, access, share));
		};
	}
}
