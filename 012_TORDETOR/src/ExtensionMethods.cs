/*
 * Command helpers for SQLite plus small string and collection utilities. ExecuteNonQuery builds a
 * command, adds any parameters, logs the SQL and runs it through SafeExecuteNonQuery, which logs
 * exceptions instead of throwing and returns -1 in that case. ExecuteNonQueryMultiple runs a batch
 * in order and uses IsExpectedOutcome to decide, by statement kind, whether each return code
 * counts as success.
 */
using weldaVo.Utilities;
using weldaVo.iwObjects;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Text;

namespace TORDETOR
{
    public static class ExtensionMethods
    {
        public static int ExecuteNonQuery(this SQLiteConnection connectionObject, string sCommandText)
        {
            return connectionObject.ExecuteNonQuery(sCommandText, null);
        }

        public static int ExecuteNonQuery(this SQLiteConnection connectionObject, string sCommandText, ParametersBuilder parameters)
        {
            using (var oCommand = connectionObject.CreateCommand() as SQLiteCommand)
            {
                oCommand.Connection = connectionObject;
                oCommand.CommandText = sCommandText;

                // A null builder means the statement has no parameters; the one-argument overload
                // relies on this.
                if (parameters != null)
                {
                    foreach (SQLiteParameter parameter in parameters)
                    {
                        oCommand.Parameters.Add(parameter);
                    }
                }

                Log.Debug(sCommandText);
                return oCommand.SafeExecuteNonQuery();
            }
        }

        private static int SafeExecuteNonQuery(this SQLiteCommand commandObject)
        {
            int iRecordsAffected = -1;

            try
            {
                iRecordsAffected = commandObject.ExecuteNonQuery();
            }
            catch (Exception exception)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, exception, exception.Message);
            }

            return iRecordsAffected;
        }

        public static bool ExecuteNonQueryMultiple(this SQLiteConnection connectionObject, string[] commands)
        {
            // An empty array never enters the loop, so the result is false.
            var bStatus = false;

            foreach (var sCommandText in commands)
            {
                var returnCode = connectionObject.ExecuteNonQuery(sCommandText);
                bStatus = IsExpectedOutcome(sCommandText, returnCode);

                // Stops at the first unexpected result; later commands are not run and earlier
                // ones are not undone.
                if (!bStatus) break;
            }

            return bStatus;
        }

        private static bool IsExpectedOutcome(string command, int returnCode)
        {
            // Takes the first six characters, uppercased and trimmed: "alter table t" gives "ALTER
            // " and then "ALTER". Commands of five characters or fewer, or ones starting with
            // spaces such as "  INSERT", fall to the default case.
            var cmdType = (!string.IsNullOrEmpty(command) && command.Length > 5) ? command.Substring(0, 6).ToUpperInvariant().Trim() : string.Empty;
            switch (cmdType)
            {
                case "UPDATE":
                case "INSERT":
                case "DELETE":
                case "ALTER":
                    return returnCode >= 0;

                case "CREATE":
                    return returnCode == 0;

                default:
                    return returnCode == -1;
            }
        }

        public static string Truncate(this string sValue, int maxLength)
        {
            // Null, empty, a negative maxLength or a string already short enough comes back
            // unchanged.
            if (!string.IsNullOrEmpty(sValue) && maxLength >= 0 && sValue.Length > maxLength)
            {
                return sValue.Substring(0, maxLength);
            }
            return sValue;
        }

        public static string ToDelimitedString(this List<int> idList, string sDelimiter)
        {
            StringBuilder delimitedString = new StringBuilder();
            foreach (var id in idList)
            {
                // The separator goes before every id except the first: ids 1, 2, 3 with "," give
                // "1,2,3", and an empty list gives an empty string.
                if (delimitedString.Length > 0)
                {
                    delimitedString.Append(sDelimiter);
                }
                delimitedString.Append(id.ToString());
            }

            return delimitedString.ToString();
        }

        public static object SafeGetValue(this Hashtable ht, string sPropertyName)
        {
            object oValue = null;

            try
            {
                // A Hashtable indexer returns null for a missing key but throws on a null key;
                // that exception is swallowed, so the result is null here too.
                oValue = ht[sPropertyName];
            }
            catch { }

            return oValue;
        }

        public static Dictionary<string, int> ToDictionaryOfIndexes(this string[] sValues)
        {
            Dictionary<string, int> indexMap = new Dictionary<string, int>();

            for(int i = 0; i < sValues.Length; i++)
            {
                try
                {
                    // Keys are lowercased. A later entry equal to an earlier one ignoring case, or
                    // a null entry, throws here and is skipped, so ["Id","NAME","id"] maps id to 0
                    // and name to 1.
                    indexMap.Add(sValues[i].ToLowerInvariant(), i);
                }
                catch { }
            }

            return indexMap;
        }
    }
}
