/*
 * Builds file helpers on the VelveMexFile and VelveMexDirectory delegates: size formatting, move
 * and copy that first ensure the destination folder, a lock probe, extension removal and polling
 * waits. EnsureFolderExistence logs failures and returns false, which Move and Copy turn into an
 * InvalidOperationException. Both waits poll after each VelveMexThread.Sleep(1000) until two
 * readings in a row match or the timeout passes.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace jalvoTra
{
	[ExcludeFromCodeCoverage]
	public static class VelveMexFileOp
	{
		/// <summary>
		/// Divides by 1024 up to three times and stops at the first unit below 1024, so 1536
		/// becomes 1.5 and prints as 1.50 KB; 1024 GB or more stays in GB.
		/// </summary>
		public static string GetFormattedFileLength(long lenBytes)
		{
			float len = lenBytes;
			if (len < 1024)
			{
				return string.Format("{0:F2} B", len);
			}

			len = len / 1024;
			if (len < 1024)
			{
				return string.Format("{0:F2} KB", len);
			}

			len = len / 1024;
			if (len < 1024)
			{
				return string.Format("{0:F2} MB", len);
			}

			len = len / 1024;
			return string.Format("{0:F2} GB", len);
		}

		public static Action<string, string> Move { get; set; } =
			(srcFilePath, destFilePath) =>
			{
				if (!VelveMexFile.Exists(srcFilePath)) { throw new ArgumentOutOfRangeException("srcFilePath", "source file does not exist"); }
				if (!EnsureFolderExistence(destFilePath, false, false)) { throw new InvalidOperationException("cannot create destination folder path"); }
				VelveMexFile.Move(srcFilePath, destFilePath);
			};
		public static Action<string, string> Copy { get; set; } =
			(srcFilePath, destFilePath) =>
			{
				if (!VelveMexFile.Exists(srcFilePath)) { throw new ArgumentOutOfRangeException("srcFilePath", "source file does not exist"); }
				if (!EnsureFolderExistence(destFilePath, false, false)) { throw new InvalidOperationException("cannot create destination folder path"); }
				VelveMexFile.Copy(srcFilePath, destFilePath, true);
			};

		public static Func<string, bool> InUse { get; set; } = (filePath) => {
			IfVelveMexFileStream stream = null;
			try
			{
				// ReadWrite with FileShare.None fails while another handle holds the file, which
				// marks it as in use; finally closes the probe stream so the check leaves no lock
				// behind.
				stream = WorkFileStream.Open(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
			}
			catch (IOException)
			{
				//the file is unavailable because it is:
				//still being written to
				//or being processed by another thread
				//or does not exist (has already been processed)
				return true;
			}
			finally
			{
				if (stream != null)
				{
					stream.Close();
				}
			}
			//file is not locked
			return false;
		};
		public static Func<string, bool, bool, bool> EnsureFolderExistence { get; set; } = (fullName, isFolderPath, forceRecreate) =>
		{
			try
			{
				string path = (isFolderPath) ? fullName : Path.GetDirectoryName(fullName);
				bool exist = VelveMexDirectory.Exists(path);
				// With forceRecreate the whole folder and its contents are deleted and then
				// created again empty.
				if ((exist) && (forceRecreate == true))
				{
					VelveMexDirectory.RecursiveDelete(path);
					exist = false;
				}

				if (!exist)
				{
					VelveMexDirectory.CreateDirectory(path);
				}
				return true;

			}
			catch (Exception ex)
			{
				WLogger.Error(ex);
			}

			return false;
		};
		/// <summary>
		/// ChangeExtension with an empty string leaves a trailing period, which TrimEnd removes:
		/// dir/report.txt becomes dir/report.
		/// </summary>
		public static Func<string, string> RemoveFileExtension { get; set; } = (filePath) => { return Path.ChangeExtension(filePath, "").TrimEnd(new char[] { '.' }); };

		public static Func<string,int, bool> WaitForFileWritingComplete
		{
			get; set;
		} = (fullName, msTimeout) =>
			{
				bool divertTimeout = false;
				DateTime startTime = WDateTime.Now();
				IfVelveMexFileInfo fi = WorkFileInfo.CreateInstance(fullName);
				long writtenBytes = -1;
				do
				{
					VelveMexThread.Sleep(1000);
					fi.Refresh();
					if (fi.Exists)
					{
						// writtenBytes starts at -1, so a match needs at least two polls; a file
						// that is still missing never updates it and the loop runs until the
						// timeout.
						if (writtenBytes == fi.Length)
						{
							//complete sttring to spooling
							break;
						}
						writtenBytes = fi.Length;
					}
					TimeSpan ts = WDateTime.Now() - startTime;
					if ((int)ts.TotalMilliseconds > msTimeout)
					{
						divertTimeout = true;
						break;
					}
				} while (true);
				return !divertTimeout;
			};
		public static Func<string, int, bool> WaitForFolderWritingComplete
		{
			get; set;
		} = (folderPath, msTimeout) => {
			bool divertTimeout = false;
			DateTime startTime = WDateTime.Now();
			IfVelveMexDirectoryInfo di = WorkDirectoryInfo.CreateInstance(folderPath);
			int countFile = -1;
			IfVelveMexFileInfo[] fi;
			do
			{
				VelveMexThread.Sleep(1000);
				di.Refresh();
				fi = di.GetFiles();
				
				// Only the number of files is compared, so the folder counts as settled once two
				// polls in a row see the same count; file sizes are not checked.
				if (fi.Length == countFile)
				{
					//complete sttring to spooling
					break;
				}
				countFile = fi.Length;

				TimeSpan ts = WDateTime.Now() - startTime;
				if ((int)ts.TotalMilliseconds > msTimeout)
				{
					divertTimeout = true;
					break;
				}
			} while (true);
			return !divertTimeout;
		};
	}
}
