/*
 * Builds an email profile from database rows that each carry a FIELD_ID and a VALUE. Each row is
 * parsed on its own: the value is converted to the type the filing profile declares for that
 * field, then set on the profile. A row that fails to parse or convert is skipped, and any
 * exception is logged for that row without stopping the others.
 */
using weldaVo.IWInterfaces;
using System;
using System.Data;
using System.Globalization;
using weldaVo.iwObjects;
using weldaVo.Utilities;

namespace TORDETOR
{
    public class WEmailProfile : WProfile
    {
        public WEmailProfile()
        {

        }

        public WEmailProfile(DataRowCollection rows)
        {
            try
            {
                // A null row collection yields an empty profile; the catch here only covers
                // enumerating the rows, since AddRow catches its own errors.
                if (rows != null)
                {
                    foreach (DataRow row in rows)
                    {
                        AddRow(row);
                    }
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, ex.Message);
            }
        }

        private void AddRow(DataRow row)
        {
            try
            {
                int intFieldId;
                // A FIELD_ID that is missing or not an integer skips the row. The cast to the enum
                // does not check that the number is a defined member.
                if (int.TryParse(row["FIELD_ID"]?.ToString() ?? "", out intFieldId))
                {
                    var fieldId = (WSProfileAttributeID)intFieldId;
                    var sValue = row["VALUE"]?.ToString();
                    // Empty values are skipped, so they never clear or overwrite an attribute.
                    if (!string.IsNullOrEmpty(sValue))
                    {
                        object convertedValue = ConvertValue(fieldId, sValue);
                        if (convertedValue != null)
                        {
                            SetAttributeByID(fieldId, convertedValue);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, ex.Message);
            }
        }

        private object ConvertValue(WSProfileAttributeID field_ID, string sValue)
        {
            var valueType = Table.FilingProfile.GetValueType(field_ID);
            switch (valueType)
            {
                case Table.ValueType.Bool:
                    // Only the exact text "1" gives true; "true", "0" or anything else gives
                    // false.
                    return sValue == "1";
                case Table.ValueType.DefaultSecurity:
                    return ConvertDefaultSecurity(sValue);
                case Table.ValueType.DateTime:
                    // AssumeUniversal makes a value with no zone count as UTC. A value that cannot
                    // be parsed returns null, and the row is skipped.
                    if (!DateTime.TryParse(sValue, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal,
                            out DateTime dtValue))
                        return null;
                    return dtValue;
                case Table.ValueType.Long:
                    if (!long.TryParse(sValue, out long iValue))
                        return null;
                    return iValue;
                default:
                    return sValue;
            }
        }

        private string ConvertDefaultSecurity(string sValue)
        {
            // Unknown codes return null, so AddRow leaves the security attribute unset.
            switch (sValue)
            {
                case "P":
                    return "public";
                case "V":
                    return "view";
                case "X":
                    return "private";
                default:
                    return null;
            }
        }
    }
}
