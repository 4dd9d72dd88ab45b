using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace jalvoTra
{
	/// <summary>
	/// Wraps a FileInfo; values such as Exists and Length stay as last read until Refresh is called.
	/// </summary>
	[ExcludeFromCodeCoverage]
	public class WorkFileInfo : IfVelveMexFileInfo
	{
		private FileInfo FileInfo { get; set; }
		public WorkFileInfo(FileInfo fi) { this.FileInfo = fi; }

		public string Name => this.FileInfo.Name;
		public string FullName => this.FileInfo.FullName;
		public long Length => this.FileInfo.Length;
		public bool Exists => this.FileInfo.Exists;

		public void Refresh()
		{
			this.FileInfo.Refresh();
		}

		public static Func<string, IfVelveMexFileInfo> CreateInstance { get; set; } = (path) => { return new WorkFileInfo(new FileInfo(path)); };
	}
}
