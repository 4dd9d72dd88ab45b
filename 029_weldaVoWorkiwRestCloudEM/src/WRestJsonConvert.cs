/*
 * Helpers that turn values into JSON text and back, and that convert single fields. The generic
 * pair uses DataContractJsonSerializer with the simple dictionary format, which writes
 * dictionaries as plain JSON objects, and both return empty results for empty input. The remaining
 * methods map dates, integers, booleans and enum names between strings and values, each with its
 * own fallback for missing or unparsable input.
 */
using System.Data.SqlTypes;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace weldaVo.Work.iwRestCloudEM
{
    using System;

    public static class WRestJsonConvert
    {
        public static string ToJsonString<T>(T input) where T : class
        {
            if (input == null)
            {
                return string.Empty;
            }
            string sJson = string.Empty;
            using (MemoryStream stream = new MemoryStream())
            {
                DataContractJsonSerializer ser = new DataContractJsonSerializer(
                                                         typeof(T),
                                                         new DataContractJsonSerializerSettings
                                                         {
                                                             UseSimpleDictionaryFormat = true
                                                         }
                                                        );
                ser.WriteObject(stream, input);
                // GetBuffer returns the stream's whole internal array, which can be longer than
                // the bytes written. The unused tail is zero, so the text is cut at the first zero
                // byte, or kept whole when there is none.
                byte[] array = stream.GetBuffer();
                int index = Array.IndexOf(array, (byte)0);
                sJson = Encoding.UTF8.GetString(stream.GetBuffer(), 0, index == -1 ? array.Length : index);
            }

            return sJson;
        }

        /// <summary>
        /// Blank input gives null, and so does a parsed object that isn't a T, because of the as
        /// cast.
        /// </summary>
        public static T FromJsonString<T>(string input) where T : class
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return default(T);
            }
            T oObject = default(T);
            using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(input)))
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(
                                                                typeof(T),
                                                                new DataContractJsonSerializerSettings
                                                                {
                                                                    UseSimpleDictionaryFormat = true
                                                                }
                                                           );
                oObject = serializer.ReadObject(ms) as T;
            }

            return oObject;
        }

        /// <summary>
        /// Non-generic form for when the type is known only at run time; the result is returned
        /// without a cast.
        /// </summary>
        public static object FromJsonString(Type t, string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return null;
            }
            object oObject = null;
            using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(input)))
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(
                                                                t,
                                                                new DataContractJsonSerializerSettings
                                                                {
                                                                    UseSimpleDictionaryFormat = true
                                                                }
                                                           );
                oObject = serializer.ReadObject(ms);
            }

            return oObject;
        }
        public static string SerializeDateTime(DateTime? dt)
        {
            // Missing values, DateTime.MinValue and MaxValue, anything at or before
            // SqlDateTime.MinValue and exactly SqlDateTime.MaxValue all serialize as null.
            if (!dt.HasValue || dt == DateTime.MinValue || dt == DateTime.MaxValue || dt <= SqlDateTime.MinValue.Value || dt == SqlDateTime.MaxValue.Value)
            {
                return null;
            }

            // Converts to UTC before formatting, and a value of Unspecified kind is treated as
            // local time. A time of 9:05:03.007 UTC comes out ending in "T09:05:03.007Z".
            DateTime utcDateTime = dt.Value.ToUniversalTime();
            return string.Format($"{utcDateTime.Year:0000}-{utcDateTime.Month:00}-{utcDateTime.Day:00}T{utcDateTime.Hour:00}:{utcDateTime.Minute:00}:{utcDateTime.Second:00}.{utcDateTime.Millisecond:000}Z");
        }

        public static DateTime DeserializeDateTime(string s)
        {
            // Strings without an offset are read as UTC. The TryParse result is ignored, so
            // unparsable or null input returns default(DateTime), which is DateTime.MinValue.
            DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out DateTime dtResult);
            return dtResult;
        }

        public static string SerializeInt(int? n)
        {
            if (!n.HasValue)
            {
                return null;
            }
            return n.Value.ToString();
        }

        public static int? DeserializeInt(string s)
        {
            // Null and non-numeric text give null rather than 0.
            int? iResult = null;
            if (int.TryParse(s, out int iTemp))
            {
                iResult = iTemp;
            }
            return iResult;
        }

        /// <summary>
        /// Returns one of three values: -1 for null or empty, 1 for text that TryParse reads as
        /// true, and 0 otherwise. So "True" gives 1, while "false" and "yes" give 0.
        /// </summary>
        public static int DeserializeBool(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return -1;
            }
            else
            {
                bool b;
                bool.TryParse(s, out b);
                return b ? 1 : 0;
            }
        }

        /// <summary>
        /// Returns the first enum member whose name matches s when case is ignored, so "active"
        /// matches Active; empty input or no match gives defaultValue.
        /// </summary>
        public static T DeserializeEnum<T>(string s, T defaultValue)
        {
            T ret = defaultValue;
            if (!string.IsNullOrEmpty(s))
            {
                foreach (T item in Enum.GetValues(typeof(T)))
                {
                    if (s.Equals(item.ToString(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        ret = item;
                        break;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Convert.ChangeType throws for values that don't convert, such as the string "yes"; only
        /// null becomes null.
        /// </summary>
        public static bool? SerializeAsBool(object o)
        {
            if (o == null)
            {
                return null;
            }

            return (bool)Convert.ChangeType(o, typeof(bool));
        }

        /// <summary>
        /// As with SerializeAsBool, only null yields null, and a string such as "1.5" is parsed
        /// with the current culture.
        /// </summary>
        public static double? SerializeAsDouble(object o)
        {
            if (o == null)
            {
                return null;
            }

            return (double)Convert.ChangeType(o, typeof(double));
        }
    }
}
