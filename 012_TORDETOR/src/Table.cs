using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace TORDETOR
{
    /// <summary>
    /// The SQL of the local databases, one nested class per table (see SchemaManager for the
    /// tables). Every value goes in as a parameter; dates are written and compared as UTC.
    /// Like IConnection, a failed statement gives a default value (-1, empty text, null) rather
    /// than an exception.
    /// </summary>
    public static partial class Table
    {
        /// <summary>
        /// How a FILING_PROFILE value is kept as text.
        /// </summary>
        public enum ValueType
        {
            String,
            Bool,
            DateTime,
            DefaultSecurity,
            Long
        }

        /// <summary>
        /// Runs an insert and returns the new row's SID, or an empty string when nothing was
        /// inserted.
        /// </summary>
        private static string InsertAndGetSID(IConnection connection, string sCommandText, ParametersBuilder parameters)
        {
            return connection.ExecuteNonQuery(sCommandText, parameters) == 1
                ? connection.GetValue("SELECT last_insert_rowid() AS SID", "SID")
                : string.Empty;
        }

        /// <summary>
        /// The rows of a query, or null when it failed.
        /// </summary>
        private static DataRowCollection SelectRows(IConnection connection, string sCommandText, ParametersBuilder parameters)
        {
            DataSet ds = connection.GetDataSet(sCommandText, parameters);
            return (ds != null && ds.Tables.Count > 0) ? ds.Tables[0].Rows : null;
        }

        /// <summary>
        /// A builder holding the ids as @tag0, @tag1, …; sTags receives the list for an IN clause.
        /// </summary>
        private static ParametersBuilder IdParameters(List<int> listIds, out string sTags)
        {
            ParametersBuilder param = ParametersBuilder.CreateInstance();
            sTags = param.AddDynamicTags(listIds ?? new List<int>());
            return param;
        }

        private static ParametersBuilder IdParameters(List<long> listIds, out string sTags)
        {
            return IdParameters(listIds?.ConvertAll(id => (int)id), out sTags);
        }

        private static string ToText(object oValue)
        {
            return (oValue == null || oValue == DBNull.Value) ? null : Convert.ToString(oValue, CultureInfo.InvariantCulture);
        }

        private static int ToInt(object oValue)
        {
            return (oValue == null || oValue == DBNull.Value) ? 0 : Convert.ToInt32(oValue, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads a stored UTC date; DateTime.MinValue when there is none.
        /// </summary>
        private static DateTime ToDate(object oValue)
        {
            if (oValue is DateTime dtValue)
            {
                return DateTime.SpecifyKind(dtValue, DateTimeKind.Utc);
            }
            return DateTime.TryParse(ToText(oValue), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out dtValue)
                ? dtValue : DateTime.MinValue;
        }
    }
}
