/*
 * Pulls string values out of an input Hashtable and normalizes a few known fields. GetValueByName
 * is the entry point other classes use: it routes Subject, ConversationThread, LocationId and
 * Sender to their own getters, and returns an empty string if any step throws.
 */
using weldaVo.Utilities;
using TORVARO.Common;
using System;
using System.Collections;
using System.Collections.Generic;

namespace TORDETOR
{
    public class InputParser
    {
        public static string GetSender(Hashtable ht)
        {
            // GetParam turns a missing key into an empty string, so lowercasing never sees null.
            return GetParamAndLog(ht, "Sender").ToLowerInvariant();
        }

        public static string GetSubject(Hashtable ht)
        {
            // Prefixes are stripped before the 256-character cut, so the limit applies to the
            // remaining text.
            return TrimEmailPrefixes(GetParamAndLog(ht, "Subject").ToLowerInvariant()).Truncate(256).Trim();
        }

        public static string GetConversationThread(Hashtable ht)
        {
            string sThreadId = GetParamAndLog(ht, "ConversationThread");
            sThreadId = sThreadId.TrimStart(new char[] { '<' }).TrimEnd(new char[] { '>' });

            // After the angle brackets are removed, ids of 44 characters or more keep only the 32
            // characters starting at index 12; shorter ids are returned whole.
            if (sThreadId.Length >= 44)
            {
                sThreadId = sThreadId.Substring(12, 32);
            }

            return sThreadId.Trim();
        }

        public static string GetLocationId(Hashtable ht)
        {
            return GetParamAndLog(ht, "LocationId");
        }

        public static List<Hashtable> GetDestinations(Hashtable ht)
        {
            // The as cast gives null when the key is missing or holds another type.
            return ht["Destinations"] as List<Hashtable>;
        }

        public static Hashtable GetTrackerContext(Hashtable ht)
        {
            return ht["TrackerContext"] as Hashtable;
        }

        public static string GetValueByName(Hashtable ht, string sValueName)
        {
            try
            {
                switch(sValueName)
                {
                    case "Subject":
                        return GetSubject(ht);

                    case "ConversationThread":
                        return GetConversationThread(ht);

                    case "LocationId":
                        return GetLocationId(ht);

                    case "Sender":
                        return GetSender(ht);

                    default:
                        return GetParam(ht, sValueName).Trim();
                }
            }
            catch
            {
                // Any exception in a getter becomes an empty string, so callers cannot tell a
                // failure from a missing value.
                return "";
            }
        }

        private static string GetParam(Hashtable ht, string strName)
        {
            return (ht[strName] != null) ? ht[strName].ToString() : string.Empty;
        }

        private static string GetParamAndLog(Hashtable ht, string strName)
        {
            string s;
            s = GetParam(ht, strName).Trim();

            // Logs separately when the key is missing or its value is null, since the returned
            // string is empty in both cases.
            LogIfNull(ht[strName], strName + " is null");
            Log.Debug(strName + " : " + s);

            return s;
        }

        private static void LogIfNull(object value, string log)
        {
            if (value == null)
            {
                Log.Debug(log);
            }
        }

        private static string TrimPrefixes(string subject, string[] prefixes, out bool bPrefixFound)
        {
            bPrefixFound = false;

            foreach(var prefix in prefixes)
            {
                // Case-insensitive, culture-invariant match at the start of the subject; only the
                // first matching prefix in list order is removed per call.
                if(subject.Length >= prefix.Length && string.Compare(prefix, subject.Substring(0, prefix.Length), true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                {
                    subject = subject.Substring(prefix.Length).Trim();
                    bPrefixFound = true;
                    break;
                }
            }

            return subject;
        }

        private static string TrimEmailPrefixes(string subject)
        {
            // Subjects of three characters or fewer skip prefix stripping.
            if(subject.Length > 3)
            {
                var prefixes = Preferences.EmailPrefixes;
                Log.Debug("E-Mail Prefix: " + prefixes);
                // Empty entries are dropped because an empty prefix would match every subject, and
                // the loop below would never end.
                var emailPrefixes = prefixes.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                bool bPrefixFound = false;
                do
                {
                    // Repeats until no prefix matches: with prefixes "re:;fw:", the subject "re:
                    // fw: hi" becomes "fw: hi" and then "hi".
                    subject = TrimPrefixes(subject, emailPrefixes, out bPrefixFound);

                } while (bPrefixFound);
            }

            return subject;
        }
    }
}
