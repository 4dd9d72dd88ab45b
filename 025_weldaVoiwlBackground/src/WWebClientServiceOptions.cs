/*
 * Reads the agent's web client options (origin restriction, allowed origins and listening port
 * range) from the option store and detects changes to them. Each public property reads the current
 * value and also stores it as the last seen value; IsThereAnyOptionChanged compares the stored
 * values against a fresh read made by Refresh. Because the properties update the stored values
 * too, reading them when the HTTP server starts sets the baseline that later checks compare
 * against. Empty or invalid option text falls back to defaults: restriction off, only the
 * hard-coded origins, and ports 17872 to 22871.
 */
using weldaVo.iwObjects;
using weldaVo.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using weldaVo.Work.Link;

namespace weldaVo.iwlBackground
{
    public class WWebClientServiceOptions
    {
        /// <summary>
        /// Compared without case; these entries are always part of the result of GetAllowedOrigins
        /// and are also added to the server's list directly.
        /// </summary>
        internal static readonly HashSet<string> HardcodedAllowedOrigins = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            // Origins that are always trusted and should always be part of the allowed origins
            @"https://work.example",
            @"https://*.work.example",
            @"https://cloudservice.example",
            @"https://*.cloudservice.example",
            @"https://portal-uk.example",
            @"https://portal-au.example",
            @"https://portal-asia.example",
        };

        /// <summary>
        /// Default bounds, used when the option is empty or invalid.
        /// </summary>
        private const int MIN_LISTENING_PORT = 17872;
        private const int MAX_LISTENING_PORT = 22871;

        /// <summary>
        /// Fetched from the server manager on every access, so each Get method sees the current
        /// options.
        /// </summary>
        private IWInterfaces.IWOptions Options
        {
            get
            {
                return WServerMgr.InstanceEx.Options;
            }
        }

        private bool LastRestrictOriginsToRegisteredServers { get; set; }
        /// <summary>
        /// Starts empty; every real read includes the hard-coded origins, so a comparison before
        /// any read would report a change.
        /// </summary>
        private string[] LastAllowedOrigins { get; set; } = new string[0];
        private PortRange LastListeningPortRange { get; set; } = new PortRange();

        /// <summary>
        /// A failure is published as a warning and keeps the values stored before it; for example,
        /// if reading the origins throws, the restriction flag is already updated while the origins
        /// and the range keep their old values.
        /// </summary>
        private void Refresh()
        {
            try
            {
                LastRestrictOriginsToRegisteredServers = GetRestrictOriginsToRegisteredServers();
                LastAllowedOrigins = GetAllowedOrigins();
                LastListeningPortRange = GetListeningPortRange();
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, ex, nameof(Refresh));
            }
        }

        /// <summary>
        /// Equality on both bounds means a re-read range equal to the last one is not a change, and
        /// the XOR hash gives equal ranges the same hash.
        /// </summary>
        public class PortRange
        {
            public int Min { get; set; } = MIN_LISTENING_PORT;
            public int Max { get; set; } = MAX_LISTENING_PORT;

            public override bool Equals(object obj)
            {
                if (obj == null || this.GetType() != obj.GetType())
                {
                    return false;
                }

                PortRange otherRange = (PortRange)obj;
                return this.Min == otherRange.Min && this.Max == otherRange.Max;
            }

            public override int GetHashCode()
            {
                return Min.GetHashCode() ^ Max.GetHashCode();
            }
        }

        /// <summary>
        /// Reading this property, like the two below, also updates the stored baseline.
        /// </summary>
        public bool RestrictOriginsToRegisteredServers
        {
            get
            {
                return LastRestrictOriginsToRegisteredServers = GetRestrictOriginsToRegisteredServers();
            }
        }

        public string[] AllowedOrigins
        {
            get
            {
                return LastAllowedOrigins = GetAllowedOrigins();
            }
        }

        public PortRange ListeningPortRange
        {
            get
            {
                return LastListeningPortRange = GetListeningPortRange();
            }
        }

        /// <summary>
        /// Saves the old values, refreshes, then compares. Origins are compared in sequence, so the
        /// same origins in a different array order also count as a change.
        /// </summary>
        public bool IsThereAnyOptionChanged()
        {
            bool lastRestrict = LastRestrictOriginsToRegisteredServers;
            string[] lastAllowed = LastAllowedOrigins;
            PortRange lastRange = LastListeningPortRange;

            Refresh();

            return (lastRestrict != LastRestrictOriginsToRegisteredServers
                || !Enumerable.SequenceEqual(lastAllowed, LastAllowedOrigins)
                || !lastRange.Equals(LastListeningPortRange));
        }

        private bool GetRestrictOriginsToRegisteredServers()
        {
            // Only "Y", in any case, turns restriction on; the default "N", empty text or any
            // other value means off.
            string value = StaticMethods.WOptionsManager_GetOptionValue(Options, @"workagent", @"RestrictOriginsToRegisteredServers", @"N");
            bool ret = string.Equals(value, @"Y", StringComparison.InvariantCultureIgnoreCase);

            return ret;
        }

        private string[] GetAllowedOrigins()
        {
            // Seeded with the hard-coded origins, so the result is never empty, and entries that
            // differ only in case collapse into one.
            HashSet<string> ret = new HashSet<string>(HardcodedAllowedOrigins, StringComparer.OrdinalIgnoreCase);
            string valueString = StaticMethods.WOptionsManager_GetOptionValue(Options, "workagent", "AllowedOrigins", "");
            if (!string.IsNullOrWhiteSpace(valueString))
            {
                // Entries are trimmed; blank entries and text that is not a well-formed absolute
                // URI are skipped.
                foreach (var origin in valueString.Split(','))
                {
                    string url = origin.Trim();
                    if (!string.IsNullOrEmpty(url) && Uri.IsWellFormedUriString(url, UriKind.Absolute))
                    {
                        ret.Add(url);
                    }
                }
            }

            string[] arr = ret.ToArray();

            Log.Debug($"Allowed origins ({arr.Length}): {string.Join(", ", arr)}");

            return arr;
        }

        /// <summary>
        /// Example: "20000 - 20010" gives Min 20000 and Max 20010, while "0-10", "10-5", "abc" or
        /// "1-2-3" are logged and the default range is kept.
        /// </summary>
        private PortRange GetListeningPortRange()
        {
            PortRange ret = new PortRange();
            string value = StaticMethods.WOptionsManager_GetOptionValue(Options, "workagent", "ListeningPortRange", "");
            if (!string.IsNullOrWhiteSpace(value))
            {
                string[] pair = value.Split('-');
                if (pair != null && pair.Length == 2
                    && int.TryParse(pair[0].Trim(), out int min)
                    && int.TryParse(pair[1].Trim(), out int max)
                    && min > 0
                    && max >= min)
                {
                    ret.Min = min;
                    ret.Max = max;
                }
                else
                {
                    Log.Warn("ignored invalid ListeningPortRange option value: " + value);
                }
            }

            return ret;
        }
    }
}
