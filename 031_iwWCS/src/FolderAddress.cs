/*
 * Parses folder email addresses into a database name and a numeric folder id, exposed together as
 * FolderID in the form database!id. TryParse first tries the strict form, whose local part is
 * {F<digits>}.<database>, and reads the id from the braces. Otherwise it tries the custom form
 * <prefix>.<database> and asks the server for the id of that prefix. Both forms may be wrapped in
 * angle brackets, which are removed before the parts are read.
 */
using dalveMex;
using weldaVo.Utilities;
using System;
using System.Text.RegularExpressions;

namespace iwWCS
{
    /// <summary>
    /// Identifies Folder Email address wherevery used throughout the solution.
    /// </summary>
    public class FolderAddress
    {
        private const StringComparison _ignoreCase = StringComparison.OrdinalIgnoreCase;
        /// <summary>
        /// Any string that matches the strict pattern also matches the custom one, so TryParse must
        /// test the strict pattern first.
        /// </summary>
        public static readonly Regex strictFolderRegex = new Regex(@"^(<|)\{[fF]\d+\}\.\w+@[\w\.-]+(>|)$", RegexOptions.Compiled);
        public static readonly Regex customFolderRegex = new Regex(@"^(<|).+\.\w+@[\w\.-]+(>|)$", RegexOptions.Compiled);

        public FolderAddress(string sDatabase, int nFolderID)
        {
            Database = sDatabase;
            FolderSID = nFolderID;
        }

        public string Database { get; private set; }

        public int FolderSID { get; private set; }

        public virtual string FolderID
        {
            get
            {
                // Database DB1 with folder id 42 gives DB1!42.
                return Database + "!" + FolderSID.ToString();
            }
        }

        public static string RemoveAngleBrackets(string emailAddress)
        {
            // Brackets are stripped only when both are present, and a lone < or > is kept; a null
            // argument throws.
            if(emailAddress.StartsWith("<", _ignoreCase) && emailAddress.EndsWith(">", _ignoreCase))
            {
                int l = emailAddress.Length;
                emailAddress = emailAddress.Substring(1, l - 2);
                emailAddress = emailAddress.Trim();
            }
            return emailAddress;
        }

        public static bool TryParse(string folderEmailAddress, out FolderAddress oFolderAddress)
        {
            oFolderAddress = null;
            if (String.IsNullOrEmpty(folderEmailAddress))
            {
                return false;
            }

            folderEmailAddress = folderEmailAddress.Trim();

            if (strictFolderRegex.IsMatch(folderEmailAddress))
            {
                // remove the angle brackets
                folderEmailAddress = RemoveAngleBrackets(folderEmailAddress);

                // For the alias {F42}.DB1, the database is DB1 and the id read from the braces is
                // 42.
                if (!TryGetDatabaseFromFolderAddress(folderEmailAddress, out string strDatabaseName))
                {
                    return false;
                }

                if (!TryGetFolderSIDFromFolderAddress(folderEmailAddress, out int nFolderSID))
                {
                    return false;
                }

                oFolderAddress = new FolderAddress(strDatabaseName, nFolderSID);
                return true;
            }
            else if(customFolderRegex.IsMatch(folderEmailAddress))
            {
                folderEmailAddress = RemoveAngleBrackets(folderEmailAddress);
                if (!TryGetDatabaseFromFolderAddress(folderEmailAddress, out string dbName))
                {
                    return false;
                }

                // Here the id comes from a server lookup by prefix instead of from the address
                // text.
                if(!TryLookupFolderSIDByFolderAddress(folderEmailAddress, out int folderId))
                {
                    return false;
                }

                oFolderAddress = new FolderAddress(dbName, folderId);
                return true;
            }

            // Addresses that match neither pattern, such as one with no dot before the @, give
            // false.
            return false;
        }

        /// <summary>
        /// Parses the database name from a folder address alias.  This fuction will handle the case where the object name (folder name)
        /// contains period characters by excluding them from the resulting database.
        /// </summary>
        private static bool TryGetDatabaseFromFolderAddress(string folderEmailAddress, out string databaseName)
        {
            databaseName = null;
            try
            {
                // Everything after the last dot of the part before @ is the database, so dots
                // inside the folder name stay out of it; a missing @ throws and ends in false.
                var atSignLocation = folderEmailAddress.IndexOf('@');
                var alias = folderEmailAddress.Substring(0, atSignLocation);
                var lastDotLocation = alias.LastIndexOf('.');
                databaseName = alias.Substring(lastDotLocation + 1);
                return !String.IsNullOrEmpty(databaseName);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to retrieve database name from folder email address");
                Log.Error(ex.Message);
                return false;
            }
        }

        private static bool TryGetFolderSIDFromFolderAddress(string folderEmailAddress, out int nFolderSID)
        {
            nFolderSID = 0;
            try
            {
                // Adding 2 skips the opening brace and the F after it: in {F42}, the start is 2,
                // the closing brace is at 4, and the digits read are 42.
                var curlyBracketStart = folderEmailAddress.IndexOf('{') + 2;
                var curlyBracketEnd = folderEmailAddress.IndexOf('}');
                var folder_id = folderEmailAddress.Substring(curlyBracketStart, curlyBracketEnd - curlyBracketStart);
                nFolderSID = Int32.Parse(folder_id);
                // Zero, as in {F0}, gives false, and so does an id too large for Int32, through
                // the catch.
                return nFolderSID > 0;
            }
            catch (Exception ex)
            {
                Log.Error("Failed to retrieve folder id from folder email address");
                Log.Error(ex.Message);
                return false;
            }
        }

        private static bool TryLookupFolderSIDByFolderAddress(string folderEmailAddress, out int folderId)
        {
            folderId = 0;
            try
            {
                // split on the dot to retrieve folder prefix and database name
                ParseLocalPart(folderEmailAddress, out string customFolderName, out string dbName);

                // Zero or less from the server lookup is treated as not found.
                folderId = EMMUtilities.GetFolderIDFromServerByEmailAddressPrefix(customFolderName, dbName);
                return folderId > 0;
            }
            catch (Exception ex)
            {
                Log.Error("Failed to lookup folder id by folder email address");
                Log.Error(ex.Message);
                return false;
            }            
        }

        /// <summary>
        /// For Team.Docs.DB1 before the @, the prefix is Team.Docs and the database is DB1; an
        /// address without @, or without a dot before it, throws ArgumentOutOfRangeException.
        /// </summary>
        public static void ParseLocalPart(string folderEmailAddress, out string folderPrefix, out string databaseName)
        {
            var atSignLocation = folderEmailAddress.IndexOf('@');
            var alias = folderEmailAddress.Substring(0, atSignLocation);
            var lastDotLocation = alias.LastIndexOf('.');
            folderPrefix = alias.Substring(0, lastDotLocation);
            databaseName = alias.Substring(lastDotLocation + 1);
        }
    }
}
