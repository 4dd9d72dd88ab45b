/*
 * Works out an update's due time and the countdown text shown before it. Dates travel as strings
 * in DateTimeStrFormat: GetUpdateDueDate produces such a string from a channel, and
 * DisplayUpdateCountDown and GetCountDownMessage compare it with a current-time string. The due
 * time comes from the channel when it carries one. Otherwise it comes from a countdown in days,
 * whose due time is computed once and cached in WOptionsSettings.AutoUpdate until Reset removes
 * it. DisplayUpdateCountDown also sets the shared IsHourDifference flag.
 */
using weldaVo.Utilities;
using weldaVo.iwObjects;
using System;
using System.Globalization;

namespace weldaVo.iwAgent
{
    public static class WUpdateCountDown
    {
        /// <summary>
        /// Parsed and written with the invariant culture, so strings round-trip regardless of the
        /// machine's regional settings.
        /// </summary>
        public static readonly string DateTimeStrFormat = "MM/dd/yyyy HH:mm:ss.fff"; // UTC; default server format

        /// <summary>
        /// Starts true and changes only when DisplayUpdateCountDown finds the due time ahead: true
        /// when under 2 days remain, false otherwise. Because it is static, all callers see the
        /// last result.
        /// </summary>
        public static bool IsHourDifference { get; private set; } = true;

        /// <summary>
        /// True when the due string is non-empty and lies after currentDate. An unparseable
        /// currentDate falls back to GetDateTime's early fixed value and so gives true; an
        /// unparseable due date gives false. With a due time 36 hours after the current time,
        /// TotalDays is 1.5, so IsHourDifference becomes true.
        /// </summary>
        public static bool DisplayUpdateCountDown(string utcUpdateDueDate, string currentDate)
        {
            bool ret = false;
            Log.Debug($"utcUpdateDueDate: {utcUpdateDueDate}, currentDate: {currentDate}");
            try
            {
                if ((false == string.IsNullOrEmpty(utcUpdateDueDate)) && (GetDateTime(currentDate, DateTimeStrFormat) < GetDateTime(utcUpdateDueDate, DateTimeStrFormat)))
                {
                    ret = true;
                    IsHourDifference = GetDateTime(utcUpdateDueDate, DateTimeStrFormat).Subtract(GetDateTime(currentDate, DateTimeStrFormat)).TotalDays < 2;
                    Log.Info($"IsHourDifference: {IsHourDifference}");
                }
            }
            catch (Exception)
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Never throws: a string that does not match the format exactly, null included, falls back
        /// to a fixed early date. Parsed values are not converted between time zones.
        /// </summary>
        private static DateTime GetDateTime(string value, string format)
        {
            try
            {
                return DateTime.ParseExact(value, format, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return DateTime.Parse("1/1/1900");
            }
        }

        /// <summary>
        /// Returns a whole-day count when at least 2 days remain, and a time and a long date
        /// separated by ';' when fewer remain. Returns an empty string when the due time has
        /// passed, the language is not listed, or anything throws. Calling it also updates
        /// IsHourDifference.
        /// </summary>
        public static string GetCountDownMessage(string utcUpdateDueDate, string currentDate, string localizationLanguage = null)
        {
            string countDownMsg = "";
            try
            {
                double dayDiff = GetDateTime(utcUpdateDueDate, DateTimeStrFormat).Subtract(GetDateTime(currentDate, DateTimeStrFormat)).TotalDays;
                bool displayMsg = DisplayUpdateCountDown(utcUpdateDueDate, currentDate);
                // Math.Round rounds halves to even: 2.6 days gives "3", 2.5 gives "2", and 3.5
                // gives "4".
                if (true == displayMsg && dayDiff >= 2)
                {
                    countDownMsg = string.Format("{0}", (int)Math.Round(dayDiff));
                }
                else if (true == displayMsg && dayDiff < 2)
                {
                    string onedayMsg = string.Empty;
                    //Below languages have similar format en-US, en-GB, de_DE, es_ES, pt-BR, fr-FR
                    if (localizationLanguage == null || localizationLanguage.Trim() == "" || localizationLanguage == "en-US" || localizationLanguage == "en-GB" || localizationLanguage == "de-DE" || localizationLanguage == "es-ES" || localizationLanguage == "pt-BR")
                    {
                        CultureInfo culture = new CultureInfo(localizationLanguage == null || localizationLanguage.Trim() == "" || localizationLanguage == "en-US" || localizationLanguage == "en-GB" ? "en-US" : localizationLanguage);
                        onedayMsg = culture.DateTimeFormat.LongDatePattern + ")";
                        // Builds a format of short time, a semicolon, then the long date with '('
                        // after the day name. With 'h:mm tt' and 'dddd, MMMM d, yyyy' the format
                        // becomes 'h:mm tt;dddd (MMMM d, yyyy)'. The replace acts only where the
                        // pattern contains "dd, ".
                        onedayMsg = culture.DateTimeFormat.ShortTimePattern + ";" + onedayMsg.Replace("dd, ", "dd (");
                        countDownMsg = GetDateTime(utcUpdateDueDate, DateTimeStrFormat).ToString(onedayMsg, culture);
                    }
                    else if (localizationLanguage == "fr-FR")
                    {
                        CultureInfo culture = new CultureInfo(localizationLanguage);
                        onedayMsg = culture.DateTimeFormat.LongDatePattern + ")";
                        // Matches "dd " instead of "dd, ", for a long date pattern whose day name
                        // is followed by a space.
                        onedayMsg = culture.DateTimeFormat.ShortTimePattern + ";" + onedayMsg.Replace("dd ", "dd (");
                        countDownMsg = GetDateTime(utcUpdateDueDate, DateTimeStrFormat).ToString(onedayMsg, culture);
                    }
                    else if (localizationLanguage == "fr-CA" || localizationLanguage == "ja-JP" || localizationLanguage == "zh-CN")
                    {
                        CultureInfo culture = new CultureInfo(localizationLanguage);
                        // Wraps the whole long date in parentheses instead of splitting it after
                        // the day name.
                        onedayMsg = "(" + culture.DateTimeFormat.LongDatePattern + ")";
                        onedayMsg = culture.DateTimeFormat.ShortTimePattern + ";" + onedayMsg;
                        countDownMsg = GetDateTime(utcUpdateDueDate, DateTimeStrFormat).ToString(onedayMsg, culture);
                    }
                }
            }
            catch (Exception)
            {
                countDownMsg = "";
            }
            return countDownMsg;
        }

        /// <summary>
        /// Returns an empty string when there is no due time, which DisplayUpdateCountDown treats
        /// as no countdown.
        /// </summary>
        public static string GetUpdateDueDate(WUpdateChannel wUpdateChannel)
        {
            var result = InternalGetUpdateDueDate(wUpdateChannel, countdownOverdueOnly: false);
            if (result == null) return string.Empty;
            return result.Value.ToString(DateTimeStrFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Only a countdown-based due time can be overdue here: in this mode a due date set on the
        /// channel makes InternalGetUpdateDueDate return null, so the result is false.
        /// </summary>
        public static bool IsUpdateCountdownOverdue(WUpdateChannel wUpdateChannel)
        {
            var result = InternalGetUpdateDueDate(wUpdateChannel, countdownOverdueOnly: true);
            // Counts the date as overdue one minute early. The comparison uses UTC time, matching
            // the value that InternalGetUpdateDueDate stores from UtcNow.
            return (result != null && result.Value < DateTime.UtcNow.AddMinutes(1));
        }

        /// <summary>
        /// Drops the cached countdown due time, so the next lookup with a countdown setting starts
        /// a new countdown from the current time.
        /// </summary>
        public static void  Reset()
        {
            WOptionsSettings.AutoUpdate.RemoveCachedUpdateDueDate();
        }

        /// <summary>
        /// Resolution order: no available update gives null, then a channel due date other than
        /// MinValue wins, then a countdown setting yields the cached due time, and otherwise the
        /// result is null.
        /// </summary>
        static DateTime? InternalGetUpdateDueDate(WUpdateChannel wUpdateChannel, bool countdownOverdueOnly)
        {
            try
            {
                if (wUpdateChannel?.IsUpdateAvailable != true) return null;

                var value = wUpdateChannel.UpdateDueDate;
                if (value != null && value != DateTime.MinValue)
                {
                    return countdownOverdueOnly ? null : value;
                }
                
                var updateCountdownInDays = WOptionsSettings.AutoUpdate.UpdateCountdownInDays;
                if (updateCountdownInDays != null)
                {
                    var cachedDueDate = WOptionsSettings.AutoUpdate.CachedUpdateDueDate;
                    // MinValue marks that no value is cached. With a 7-day countdown, the first
                    // call stores the current UTC time plus 7 days, and later calls return that
                    // same value until Reset.
                    if (cachedDueDate == DateTime.MinValue)
                    {
                        cachedDueDate = DateTime.UtcNow.AddDays((double)updateCountdownInDays);
                        WOptionsSettings.AutoUpdate.CachedUpdateDueDate = cachedDueDate;
                        Log.Debug($"force update installation after {cachedDueDate:G}");
                    }

                    return cachedDueDate;
                }
            }
            catch (Exception ex) 
            {
                // Any exception is logged and treated as having no due date.
                Log.Warn(nameof(InternalGetUpdateDueDate), ex);
            }
            return null;
        }
    }
}
