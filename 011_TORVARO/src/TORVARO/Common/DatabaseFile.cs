/*
 * Finds where each database file lives. The folder comes from a registry-configured path when one
 * is set; otherwise it is the work folder root, or its WCS subfolder for the WCS database.
 * GetFilePath joins that folder with the fixed file name for the type.
 */
using System.IO;
using weldaVo.Utilities;

namespace TORVARO.Common
{
    public static class DatabaseFile
    {
        public const string SUGGESTION_DB_NAME = "torvaRoDB2.sdf";
        public const string WCS_DB_NAME = "imanWCSDB2.sdf";

        //These names will be used when we want to migrate data from 
        //old password protected DB to new DB style
        public const string OLD_DB_FILENAME = "torvaRoDB.sdf";
        public const string OLD_WCS_FILENAME = "imanWCSDB.sdf";


        public static string GetDBDir(DatabaseType dbType)
        {
            //Prefer custom path, if avalailable

            string dbDir = (dbType == DatabaseType.WCS ? Preferences.CustomWCSDBPath : Preferences.CustomSuggestionDBPath);

            if (string.IsNullOrEmpty(dbDir))
            {
                // The Suggestion database sits directly in the root, and WCS sits in a subfolder
                // of it.
                dbDir = dbType == DatabaseType.WCS ? Path.Combine(SysWorkFolder.Root, "WCS") : SysWorkFolder.Root;
            }


            // Runs on every lookup, so a caller that only needs a path, such as KeyFile, still
            // creates the folder if it is missing.
            if (!Directory.Exists(dbDir))
            {
                Directory.CreateDirectory(dbDir);
            }

            return dbDir;
        }

        public static string GetFilePath(DatabaseType dbType)
        {
            return Path.Combine(GetDBDir(dbType), GetFileName(dbType));
        }

        public static string GetFileName(DatabaseType dbType)
        {
			return dbType == DatabaseType.WCS ? WCS_DB_NAME : SUGGESTION_DB_NAME;
        }
    }
}
