/*
 * Stores a filing request's profile in FILING_PROFILE as one text row per attribute and reads it
 * back, converting each attribute by the type GetValueType gives it. InsertProfile runs every
 * attribute through ToStoredText, which turns flags into "1" or "0", dates into universal time
 * text and default security through DefaultSecurityParser, and writes only non-empty results.
 * GetProfile hands the stored rows, in the order they were written, to WEmailProfile, and Delete
 * drops the rows of a batch of requests.
 */
using weldaVo.IWInterfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace TORDETOR
{
    public static partial class Table
    {
        /// <summary>
        /// FILING_PROFILE: the profile a request's e-mails are filed with, one row per set
        /// attribute, its value kept as text (see GetValueType).
        /// </summary>
        public static class FilingProfile
        {
            /// <summary>
            /// Stores every attribute the profile has a value for.
            /// </summary>
            public static void InsertProfile(IConnection connection, int nRequestId, IWEnumerableProfile profile)
            {
                // Walks the enum rather than the profile, so an attribute is stored only if it has
                // an enum member and a non-null value.
                foreach (WSProfileAttributeID fieldId in Enum.GetValues(typeof(WSProfileAttributeID)))
                {
                    string sValue = ToStoredText(fieldId, profile.GetAttributeValueByID(fieldId));
                    // Null and empty text is skipped, but a flag with any non-null value still
                    // yields "1" or "0", so a false flag is stored as a "0" row.
                    if (!string.IsNullOrEmpty(sValue))
                    {
                        connection.ExecuteNonQuery("INSERT INTO FILING_PROFILE(REQUEST_ID, FIELD_ID, VALUE) VALUES(@RequestId, @FieldId, @Value)",
                            ParametersBuilder.CreateInstance().Add("RequestId", DbType.Int32, nRequestId)
                                .Add("FieldId", DbType.Int32, (int)fieldId).Add("Value", sValue));
                    }
                }
            }

            /// <summary>
            /// The request's profile; null when none was stored.
            /// </summary>
            public static IWEnumerableProfile GetProfile(IConnection connection, int nRequestId)
            {
                // Ordering by SID returns the attributes in the order InsertProfile wrote them.
                DataRowCollection rows = SelectRows(connection, "SELECT FIELD_ID, VALUE FROM FILING_PROFILE WHERE REQUEST_ID = @RequestId ORDER BY SID",
                    ParametersBuilder.CreateInstance().Add("RequestId", DbType.Int32, nRequestId));
                // Both a null result and zero rows give null, so callers cannot tell a failed read
                // from a request without a profile.
                return (rows != null && rows.Count > 0) ? new WEmailProfile(rows) : null;
            }

            public static int Delete(IConnection connection, List<int> listRequestIds)
            {
                // IdParameters supplies the placeholder text spliced into the IN list and the
                // parameters holding the ids; the return is the number of rows deleted.
                ParametersBuilder param = IdParameters(listRequestIds, out string sTags);
                return connection.ExecuteNonQuery("DELETE FROM FILING_PROFILE WHERE REQUEST_ID IN (" + sTags + ")", param);
            }

            /// <summary>
            /// Custom fields 17-20 are numbers, 21-24 dates and 25-28 flags (as in WORKSPACE);
            /// the default security is a one-letter code; the rest is text.
            /// </summary>
            public static ValueType GetValueType(WSProfileAttributeID fieldId)
            {
                // The range tests compare the enum's underlying values, so they hold only while
                // custom fields 17 to 20, 21 to 24 and 25 to 28 stay consecutive in
                // WSProfileAttributeID; for example imProfileCustom22 falls in the second range
                // and is treated as a date.
                if (fieldId >= WSProfileAttributeID.imProfileCustom17 && fieldId <= WSProfileAttributeID.imProfileCustom20)
                {
                    return ValueType.Long;
                }
                if (fieldId >= WSProfileAttributeID.imProfileCustom21 && fieldId <= WSProfileAttributeID.imProfileCustom24)
                {
                    return ValueType.DateTime;
                }
                if (fieldId >= WSProfileAttributeID.imProfileCustom25 && fieldId <= WSProfileAttributeID.imProfileCustom28)
                {
                    return ValueType.Bool;
                }
                return fieldId == WSProfileAttributeID.imProfileDefaultSecurity ? ValueType.DefaultSecurity : ValueType.String;
            }

            private static string ToStoredText(WSProfileAttributeID fieldId, object oValue)
            {
                if (oValue == null)
                {
                    return null;
                }
                switch (GetValueType(fieldId))
                {
                    case ValueType.Bool:
                        // A bool maps directly; anything else counts as true only when its text is
                        // "1" or "true" in any case, so "yes" or "2" is stored as "0".
                        return (oValue is bool bValue ? bValue : oValue.ToString() == "1" || oValue.ToString().Equals("true", StringComparison.OrdinalIgnoreCase)) ? "1" : "0";
                    case ValueType.DateTime:
                        // A DateTime is moved to universal time and written as "yyyy-MM-dd
                        // HH:mm:ss" in the invariant culture, so a local 14:30 at UTC+2 is stored
                        // with 12:30:00; any other value keeps its own text.
                        return oValue is DateTime dtValue ? dtValue.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) : oValue.ToString();
                    case ValueType.DefaultSecurity:
                        return DefaultSecurityParser.ConvertToNVarChar(oValue.ToString());
                    default:
                        // Numbers and text are formatted in the invariant culture, so the stored
                        // decimal separator does not depend on the machine's settings.
                        return Convert.ToString(oValue, CultureInfo.InvariantCulture);
                }
            }
        }
    }
}
