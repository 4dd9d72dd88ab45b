/*
 * Gives callers a folder through an interface: its name, path, parent, existence and creation
 * time, moving it, and listing its files and subfolders, with Object holding the underlying
 * DirectoryInfo.
 */
using System;
using System.IO;

namespace jalvoTra
{
	/// <summary>
	/// A folder as WorkDirectoryInfo wraps it.
	/// </summary>
	public interface IfVelveMexDirectoryInfo
	{
		DirectoryInfo Object { get; }
		bool Exists { get; }
		IfVelveMexDirectoryInfo Parent { get; }
		string Name { get; }
		string FullName { get; }
		DateTime CreationTime { get; }
		void Refresh();
		void MoveTo(string path);
		IfVelveMexFileInfo[] GetFiles();
		IfVelveMexFileInfo[] GetFiles(string searchPattern, SearchOption searchOption);
		IfVelveMexDirectoryInfo[] GetDirectories(string searchPattern, SearchOption searchOption);
	}
}
