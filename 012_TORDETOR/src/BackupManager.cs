/*
 * Copies a database file into a Backups folder beside it, at most once per calendar day, then
 * prunes the folder to the ten most recently written backups. CreateBackUp runs the steps in order
 * and prunes only when the day's copy exists. FileComparer sorts backups oldest first by last
 * write time, so pruning deletes from the front of the list.
 */
using System;
using System.IO;
using System.Collections.Generic;

using weldaVo.Utilities;
using weldaVo.iwObjects;

namespace TORDETOR
{
    public static class BackupManager
	{
		private const string SUGGESTION_DB_NAME = "selraDor3";		//When Database version changes its value; so we can have separate name 

        public static bool CreateBackUp(string sSourceFile)
        {
            string strBackUp = GetBackupDirectory(sSourceFile);
            if (!System.IO.Directory.Exists(strBackUp))
            {
                System.IO.Directory.CreateDirectory(strBackUp);
            }
            string BackUpFileName = CreateBackUpFile(sSourceFile, strBackUp);
            if (File.Exists(BackUpFileName))
            {
                DeleteOldBackupFiles(strBackUp);
            }
			return File.Exists(BackUpFileName);
        }

        #region Private Methods

        static string GetBackupDirectory(string sSourceFile)
		{
			return Path.Combine(Path.GetDirectoryName(sSourceFile), "Backups");
		}

		static string CreateBackUpFile(string sSource, string strBackUp)
		{
			if (System.IO.Directory.Exists(strBackUp) == false)
			{
				System.IO.Directory.CreateDirectory(strBackUp);
			}
			string fileNamePrefix = "";
			fileNamePrefix = SUGGESTION_DB_NAME;
			string fileName = "";
			DateTime date = DateTime.Now;
			// The name is the prefix, a space-dash-space, then month-day-year zero-padded to two,
			// two and four digits, plus a .DB extension.
			string datePart = string.Format("{0:D2}-{1:D2}-{2:D4}", date.Month, date.Day, date.Year);
			fileNamePrefix = string.Format("{0} - {1}.DB", fileNamePrefix, datePart);
			fileName = Path.Combine(strBackUp, fileNamePrefix);
			// A second call on the same day finds the file and skips the copy, keeping the earlier
			// backup.
			if (false == File.Exists(fileName))
			{
				File.Copy(sSource, fileName);
			}
			return fileName;
		}

		static void DeleteOldBackupFiles(string strBackUp)
		{
			string mask = "";
			string[] files = null;
			try
			{
				IComparer<FileInfo> comparer = new FileComparer();
				mask = SUGGESTION_DB_NAME + "*.DB";
				files = System.IO.Directory.GetFiles(strBackUp, mask);
				// Nothing is deleted until there are more than ten matching files.
				if ((files != null) && (files.Length > 10))
				{
					List<FileInfo> fileInfoList = new List<FileInfo>(files.Length);
					for (int i = 0; i < files.Length; i++)
					{
						FileInfo fileInfo = new FileInfo(files[i]);
						fileInfoList.Add(fileInfo);
					}
					fileInfoList.Sort(comparer);
					try
					{
						int i = 0;
						// Deletes from the oldest end until ten remain, so with 13 files indices
						// 0, 1 and 2 go. A failing delete ends the loop and is logged, leaving the
						// remaining old files in place.
						while (fileInfoList.Count - i > 10)
						{
							File.Delete(fileInfoList[i++].FullName);
						}
					}
					catch (Exception ex)
					{
						WProdCloudLog.PublishException(ExceptionType.Error, ex, ex.ToString());
					}
				}
			}
			catch (Exception ex)
			{
				WProdCloudLog.PublishException(ExceptionType.Error, ex, ex.ToString());
			}
		}

		#endregion
	}

	internal class FileComparer : IComparer<FileInfo>
	{
		public FileComparer()
		{
		}

		public int Compare(FileInfo x, FileInfo y)
		{
			if (x.LastWriteTime > y.LastWriteTime)
			{
				return 1;
			}

			if (x.LastWriteTime < y.LastWriteTime)
			{
				return -1;
			}
			return 0;
		}
	}
}
