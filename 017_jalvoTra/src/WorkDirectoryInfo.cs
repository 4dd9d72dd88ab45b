/*
 * Wraps a DirectoryInfo behind IfVelveMexDirectoryInfo, forwarding properties and moves and
 * turning file and folder listings into arrays of WorkFileInfo or WorkDirectoryInfo wrappers.
 * WaitForFolderWritingComplete relies on it by calling Refresh and then GetFiles on each poll.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace jalvoTra
{
	[ExcludeFromCodeCoverage]
	public class WorkDirectoryInfo : IfVelveMexDirectoryInfo
	{
		private DirectoryInfo DirectoryInfo { get; set; }
		public WorkDirectoryInfo(DirectoryInfo di) { this.DirectoryInfo = di; }

		public DirectoryInfo Object { get { return this.DirectoryInfo; } }

		public bool Exists
		{
			get
			{
				return this.DirectoryInfo.Exists;
			}
		}
		public IfVelveMexDirectoryInfo Parent
		{
			get
			{
				// Builds a fresh wrapper from the parent's full path rather than reusing the
				// parent DirectoryInfo.
				return CreateInstance(this.DirectoryInfo.Parent.FullName);
			}
		}

		/// <summary>
		/// DirectoryInfo caches Exists and its timestamps, so call this before reading them again
		/// after the disk changes.
		/// </summary>
		public void Refresh()
		{
			this.DirectoryInfo.Refresh();
		}

		public string Name
		{
			get
			{
				return this.DirectoryInfo.Name;
			}
		}

		public string FullName
		{
			get
			{
				return this.DirectoryInfo.FullName;
			}
		}

		public DateTime CreationTime
		{
			get
			{
				return this.DirectoryInfo.CreationTime;
			}
		}

		public void MoveTo(string path)
		{
			this.DirectoryInfo.MoveTo(path);
		}

		public IfVelveMexFileInfo[] GetFiles()
		{
			List<IfVelveMexFileInfo> lst = new List<IfVelveMexFileInfo>();
			try
			{
				// Any exception, such as a missing folder or denied access, is swallowed and
				// yields an empty array.
				FileInfo[] fileInfoList = this.DirectoryInfo.GetFiles();

				if (fileInfoList != null)
				{
					foreach (FileInfo f in fileInfoList)
					{
						lst.Add(new WorkFileInfo(f));
					}
				}
			}
			catch (Exception)
			{
			}

			return lst.ToArray();
		}

		public IfVelveMexFileInfo[] GetFiles(string searchPattern, SearchOption searchOption)
		{
			List<IfVelveMexFileInfo> lst = new List<IfVelveMexFileInfo>();
			// Unlike the parameterless overload, failures here propagate to the caller;
			// SearchOption.AllDirectories also lists files in subfolders.
			FileInfo[] fileInfoList = this.DirectoryInfo.GetFiles(searchPattern, searchOption);

			if (fileInfoList != null)
			{
				foreach (FileInfo f in fileInfoList)
				{
					lst.Add(new WorkFileInfo(f));
				}
			}

			return lst.ToArray();
		}

		public IfVelveMexDirectoryInfo[] GetDirectories(string searchPattern, SearchOption searchOption)
		{
			List<IfVelveMexDirectoryInfo> lst = new List<IfVelveMexDirectoryInfo>();
			DirectoryInfo[] di = this.DirectoryInfo.GetDirectories(searchPattern, searchOption); ;

			if (di != null)
			{
				foreach (DirectoryInfo d in di)
				{
					lst.Add(new WorkDirectoryInfo(d));
				}
			}
			return lst.ToArray();
		}


		public static Func<string, IfVelveMexDirectoryInfo> CreateInstance { get; set; } = (path) => { return new WorkDirectoryInfo(new DirectoryInfo(path)); };
	}

}
