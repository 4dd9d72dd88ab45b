using weldaVo.Utilities;
using TORVARO.Common;
using System.IO;

namespace TORDETOR
{
    /// <summary>
    /// Looks for a database of the earlier file format (TORVARO.Common.DatabaseFile: the SQL
    /// Server Compact ".sdf" files). Reading one needs SQL Server Compact, which this build does
    /// not have, so such a file is reported and left in place, and the SQLite database is made
    /// afresh beside it.
    /// </summary>
    public static class MigrationHelper
    {
        /// <summary>
        /// Returns whether a database was migrated. useSharedCondition asks to hold off other
        /// processes while migrating; there is no migration to hold them off for.
        /// </summary>
        public static bool MigrateDatabaseIfNeeded(DatabaseType dbType, bool useSharedCondition)
        {
            string sOldPath = DatabaseFile.GetFilePath(dbType);
            string sOlderPath = Path.Combine(DatabaseFile.GetDBDir(dbType), dbType == DatabaseType.WCS ? DatabaseFile.OLD_WCS_FILENAME : DatabaseFile.OLD_DB_FILENAME);
            foreach (string sPath in new[] { sOldPath, sOlderPath })
            {
                if (VelveMexFile.Exists(sPath))
                {
                    Log.Warn($"{sPath} is a SQL Server Compact database, which cannot be read here; it is not migrated.");
                }
            }
            return false;
        }
    }
}
