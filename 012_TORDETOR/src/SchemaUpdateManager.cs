/*
 * Brings an existing suggestion database up to schema 3.0 by reading the version stored in
 * DATABASE_VERSION and running each later step in ascending order. GetDBSchemaVersion supplies the
 * number, and UpgradeSchemaSuggestionDb picks the steps. Each step sends its ALTER TABLE together
 * with the UPDATE that stamps the new version in one ExecuteNonQueryMultiple call. Exceptions are
 * logged through WProdCloudLog and are not rethrown.
 */
using System;
using System.Data.SQLite;
using System.Globalization;

using weldaVo.Utilities;
using weldaVo.iwObjects;

namespace TORDETOR
{
    public static class SchemaUpdateManager
    {
        /// <summary>
        /// Upgrades the database schema based on database version.
        /// </summary>
        public static bool UpgradeSchemaSuggestionDb( SQLiteConnection conn)
        {
            bool bResult = false;
            
            try
            {
                // A missing table, an empty table or unparsable text all come back as 0, which the
                // check below rejects before any ALTER runs.
                double dbSchemaVersion = GetDBSchemaVersion(conn);

                Log.Debug(string.Format(CultureInfo.InvariantCulture, "SuggestionDB Schema Version = {0}", dbSchemaVersion.ToString(CultureInfo.InvariantCulture)), 0);
                
                if (dbSchemaVersion <= 0.0)
                {
                    return false;
                }

                // The checks are separate ifs rather than else-ifs, so a 2.7 database runs 2.8,
                // then 2.9, then 3.0 in order. A failed step ends the upgrade and returns false;
                // otherwise the last step's outcome is returned, and a database already at 3.0 returns false.
                if( dbSchemaVersion <= 2.7)
                {
                    bResult = UpdateDBSchemaVer2Dot8(conn);
                    if (!bResult)
                    {
                        return false;
                    }
                }

                if( dbSchemaVersion <= 2.8)
                {
                    bResult = UpdateDBSchemaVer2Dot9(conn);
                    if (!bResult)
                    {
                        return false;
                    }
                }

                if (dbSchemaVersion <= 2.9)
                {
                    bResult = UpdateDBSchemaVer3Dot0(conn);
                }
            }
            catch( Exception exc)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, exc, exc.Message);
            }
            return bResult;
        }

        /// <summary>
        /// Reports success without using the connection.
        /// </summary>
        public static bool UpgradeSchemaWCSDB(SQLiteConnection conn)
        {
            return true;
        }

        /// <summary>
        /// Reads only the first row returned, and commas become dots before parsing with a '.'
        /// separator. For example, '3,0' written under a comma culture reads back as 3.0. On any
        /// exception, the 0 set below is returned.
        /// </summary>
        public static double GetDBSchemaVersion(SQLiteConnection oConn)
        {
            double dbSchemaVersion = 0;

            try
            {
                NumberFormatInfo provider = new NumberFormatInfo();
				provider.NumberDecimalSeparator = ".";

                String versionString = string.Empty;

                using (SQLiteCommand cmdGetVersion = oConn.CreateCommand())
                {
                    cmdGetVersion.CommandText = @"SELECT Version FROM DATABASE_VERSION";
                    using (SQLiteDataReader reader = cmdGetVersion.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            versionString = reader["Version"].ToString().Trim();
                            break;
                        }
                        reader.Close();
                    }
                }

                if (!String.IsNullOrEmpty(versionString))
                {
                    versionString = versionString.Replace(',', '.');
                    dbSchemaVersion = Convert.ToDouble(versionString, provider);
                }
            }
            catch (Exception exc)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, exc, exc.Message);                
            }
            return dbSchemaVersion;
        }

        #region  Version 2.8
        /// <summary>
        /// Adds FILING_EMAILS.Description and stamps 2.8. The UPDATE has no WHERE clause, so every
        /// DATABASE_VERSION row is changed. It returns false after logging if the batch throws.
        /// </summary>
        public static bool UpdateDBSchemaVer2Dot8(SQLiteConnection oConn)
        {
            bool bres = false;
            try
            {
                    string[] sql = new string[]{
                        "ALTER TABLE FILING_EMAILS ADD Description nvarchar(256) NULL DEFAULT ('');",
                        "UPDATE DATABASE_VERSION SET Version = '2.8', ChangePackage = 'Schema Updated 2.8'",
                    };

                    bres = oConn.ExecuteNonQueryMultiple( sql);
            }
            catch (Exception exc)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, exc, exc.Message);                
            }
            return bres;
        }
        #endregion

        #region  Version 2.9
        /// <summary>
        /// The ALTER must come first in the array because the UPDATE fills the new GUID column, and
        /// one new GUID goes into every row. The GUID text holds only hex digits and hyphens, so
        /// quoting it inline yields well-formed SQL.
        /// </summary>
        public static bool UpdateDBSchemaVer2Dot9(SQLiteConnection oConn)
        {
            bool bres = false;
            try
            {
                    string[] sql = new string[]{
                        "ALTER TABLE DATABASE_VERSION ADD GUID NVARCHAR(256); ",
                        string.Format("UPDATE DATABASE_VERSION SET GUID = '{0}', Version = '2.9', ChangePackage = 'Schema Updated 2.9';", System.Guid.NewGuid().ToString())
                    };

                    bres = oConn.ExecuteNonQueryMultiple( sql);
            }
            catch (Exception exc)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, exc, exc.Message);                
            }

            return bres;
        }
        #endregion

        #region Version 3.0
        /// <summary>
        /// The last step: it adds FILING_TASKS.FilingDocumentID and stamps 3.0, the same version a
        /// new database gets from SchemaManager.
        /// </summary>
        public static bool UpdateDBSchemaVer3Dot0(SQLiteConnection oConn)
        {
            bool bres = false;

            try
            {
                string[] sql = new string[]{
                        "ALTER TABLE FILING_TASKS ADD FilingDocumentID nvarchar(256) NULL;",
                        "UPDATE DATABASE_VERSION SET Version = '3.0', ChangePackage = 'Schema Updated 3.0'",
                    };

                bres = oConn.ExecuteNonQueryMultiple(sql);
            }
            catch (Exception exc)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, exc, exc.Message);
            }
            return bres;
        }
        #endregion
    }
}
