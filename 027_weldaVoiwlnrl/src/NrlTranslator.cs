/*
 * Translates a document or folder number from an old database into a target database and server,
 * using rules from an XML file. DoTranslate finds and deserializes that file, then passes it to
 * OnTranslateDocument or OnTranslateFolder. Document translation first tries numeric ranges with
 * an offset, which gives a final number. If no range matches, it falls back to profile search
 * criteria that the caller must still resolve. Folders map to the first usable target and keep
 * their number. Config or parsing failures inside DoTranslate are logged and become a null result.
 * Invalid arguments throw to the caller before any file is read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using weldaVo.iwObjects;

namespace weldaVo.iwlnrl
{
    #region classes for deserialization

    /// <summary>
    /// Expected shape: &lt;databases&gt;&lt;database name&gt;&lt;conversion start end
    /// offset&gt;&lt;database name dms/&gt;&lt;search&gt;&lt;profile id description
    /// format/&gt;&lt;/search&gt;&lt;/conversion&gt;&lt;/database&gt;&lt;/databases&gt;.
    /// </summary>
    [XmlRoot("databases")]
    public class NrlTranslation
    {
        [XmlElement("database")]
        public NrlDatabaseTranslation[] Databases { get; set; }
    }

    public class NrlDatabaseTranslation
    {
        [XmlAttribute("name")]
        public string OldDatabaseName { get; set; }

        [XmlElement("conversion")]
        public NrlConversion[] Conversions { get; set; }
    }

    /// <summary>
    /// Start, End and Offset stay strings and are parsed with TryParse later, so a malformed value
    /// only disqualifies this conversion instead of failing the whole deserialization.
    /// </summary>
    public class NrlConversion
    {
        [XmlAttribute("start")]
        public string Start { get; set; }

        [XmlAttribute("end")]
        public string End { get; set; }

        [XmlAttribute("offset")]
        public string Offset { get; set; }

        [XmlElement("database")]
        public NrlConversionTarget Target { get; set; }

        [XmlElement("search")]
        public NrlConversionSearch[] Searches { get; set; }
    }

    public class NrlConversionTarget
    {
        [XmlAttribute("name")]
        public string DatabaseName { get; set; }

        [XmlAttribute("dms")]
        public string ServerName { get; set; }
    }

    public class NrlConversionSearch
    {
        [XmlElement("profile")]
        public NrlConversionSearchProfile[] Profiles { get; set; }
    }

    public class NrlConversionSearchProfile
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlAttribute("description")]
        public string Description { get; set; }

        [XmlAttribute("format")]
        public string Format { get; set; }
    }

    #endregion

    /// <summary>
    /// When Resolved is true, TargetNumber is final. When it is false, TargetNumber just repeats
    /// the source number and the target document must be found using ProfileSearches.
    /// </summary>
    public class NrlTranslationResult
    {
        public bool Resolved { get; set; }
        public string SourceDatabase { get; set; }
        public long SourceNumber { get; set; }
        public string TargetDatabase { get; set; }
        public long TargetNumber { get; set; }
        public string TargetServer { get; set; }
        /// <summary>
        /// Holds one dictionary per accepted search entry, each with one attribute/value pair or a
        /// database/number pair.
        /// </summary>
        public Dictionary<WSProfileAttributeID, string>[] ProfileSearches { get; set; }
    }

    public class NrlTranslator : INrlTranslator
    {
        private const string CONFIG_FILE_NAME = "nrl_translation.xml";
        /// <summary>
        /// These ranges apply only to the two-profile search form: one id must be in 27–40 and
        /// receives the database name, the other in 41–44 and receives the number.
        /// </summary>
        private const int FIRST_DYNAMIC_ATTR_ID = 27;
        private const int LAST_DYNAMIC_ATTR_ID = 40;
        private const int FIRST_CUSTOM_ATTR_ID = 41;
        private const int LAST_CUSTOM_ATTR_ID = 44;

        /// <summary>
        /// docNum must parse to a positive long, so "0", "-5" or "abc" throw. An unparsable or
        /// missing docVer leaves ver at 0, which later counts as "no version".
        /// </summary>
        public NrlTranslationResult TranslateDocument(string database, string docNum, string docVer)
        {
            if (string.IsNullOrEmpty(database))
            {
                throw new ArgumentNullException(nameof(database));
            }
            if (!long.TryParse(docNum, out long num) || num <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(docNum));
            }

            long.TryParse(docVer, out long ver);
            return DoTranslate(database, num, ver, OnTranslateDocument);
        }

        public NrlTranslationResult TranslateFolder(string database, string folderNum)
        {
            Log.TraceEnter("database: " + database + ", folderNum: " + folderNum);
            if (string.IsNullOrEmpty(database))
            {
                throw new ArgumentNullException(nameof(database));
            }
            if (!long.TryParse(folderNum, out long num) || num <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(folderNum));
            }

            return DoTranslate(database, num, 0, OnTranslateFolder);
        }

        /// <summary>
        /// Returns null when no config file exists, when the root element does not match, when
        /// deserialization yields nothing, or when anything throws. Exceptions are published as
        /// fatal rather than rethrown, so callers only see null.
        /// </summary>
        private NrlTranslationResult DoTranslate(string database, long num, long ver, Func<NrlTranslation, string, long, long, NrlTranslationResult> callback)
        {
            NrlTranslationResult result = null;
            try
            {
                string configPath = GetExistingConfigureFile();
                if (!string.IsNullOrEmpty(configPath))
                {
                    Log.Debug("found nrl translation configure file, path: " + configPath);

                    var serializer = new XmlSerializer(typeof(NrlTranslation));
                    // Unexpected elements and attributes are only logged, so extra content in the
                    // file does not stop deserialization.
                    serializer.UnknownNode += new XmlNodeEventHandler((sender, e) => Log.Warn("Unknown Node: " + e?.Name + " - " + e?.Text));
                    serializer.UnknownAttribute += new XmlAttributeEventHandler((sender, e) =>
                        {
                            Log.Warn("Unknown attribute: " + e?.Attr?.Name + " - " + e?.Attr?.Value);
                        });

                    using (var reader = XmlReader.Create(configPath))
                    {
                        // CanDeserialize checks that the reader is positioned on a <databases>
                        // root. A file with any other root silently gives a null result.
                        if (serializer.CanDeserialize(reader))
                        {
                            var resultt = serializer.Deserialize(reader) as NrlTranslation;
                            if (resultt != null)
                            {
                                result = callback(resultt, database, num, ver);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Fatal, ex);
            }
            return result;
        }

        /// <summary>
        /// Runs two passes over the database entries whose name matches case-insensitively. The
        /// first pass returns a resolved result from a numeric range. The second runs only if no
        /// range matched, and gathers profile search criteria.
        /// </summary>
        private NrlTranslationResult OnTranslateDocument(NrlTranslation config, string database, long num, long ver)
        {
            if (config?.Databases?.Any() != true)
            {
                Log.Warn("abort nrl translation, reason: empty database collection in configure file");
                return null;
            }

            // Entries and conversions are checked in file order, and the first conversion whose
            // range covers num wins, even across several entries with the same name.
            foreach (var db in config.Databases)
            {
                if (database.Equals(db.OldDatabaseName, StringComparison.OrdinalIgnoreCase))
                {
                    if (db.Conversions?.Any() != true)
                    {
                        Log.Warn($"skipped, missing conversion for database '{database}' in configure file");
                        continue;
                    }

                    foreach (var conversion in db.Conversions)
                    {
                        if (string.IsNullOrEmpty(conversion.Target?.DatabaseName))
                        {
                            Log.Warn($"skipped, missing target database for converting '{database}' in configure file");
                            continue;
                        }

                        // Both bounds are inclusive, and the range is ignored when start is
                        // negative, end < start, or either bound does not parse. For example,
                        // start 1000, end 1999, offset 500000 and num 1234 give target number
                        // 501234.
                        if (long.TryParse(conversion.Start, out long start) && start >= 0 &&
                            long.TryParse(conversion.End, out long end) && end >= start &&
                            num >= start && num <= end)
                        {
                            long offset = 0;
                            // A missing or non-numeric offset keeps 0, so the document keeps its
                            // number in the target database.
                            if (long.TryParse(conversion.Offset, out long value))
                            {
                                offset = value;
                            }

                            Log.Debug($"resolved document via defined range and offset, range: {start} - {end}, offset: {offset}");
                            return new NrlTranslationResult
                            {
                                Resolved = true,
                                SourceDatabase = database,
                                SourceNumber = num,
                                TargetDatabase = conversion.Target.DatabaseName,
                                TargetNumber = num + offset,
                                TargetServer = conversion.Target.ServerName
                            };
                        }
                    }
                }
            }

            // Collects criteria from every matching conversion that has a target and searches.
            // target ends up as the last conversion that contributed, and all criteria are
            // reported against that one target.
            NrlConversionTarget target = null;
            var profileAttributes = new List<Dictionary<WSProfileAttributeID, string>>();
            foreach (var db in config.Databases)
            {
                if (database.Equals(db.OldDatabaseName, StringComparison.OrdinalIgnoreCase))
                {
                    if (db.Conversions?.Any() == true)
                    {
                        foreach (var conversion in db.Conversions)
                        {
                            if (string.IsNullOrEmpty(conversion.Target?.DatabaseName))
                            {
                                continue;
                            }
                            if (conversion.Searches?.Any() == true)
                            {
                                foreach (var search in conversion.Searches)
                                {
                                    if (search.Profiles?.Any() == true)
                                    {
                                        // Single-profile form: only the first profile with a
                                        // non-blank format is used, and the others in the same
                                        // search are ignored.
                                        var searchProfile = search.Profiles.FirstOrDefault(p => !string.IsNullOrEmpty(p.Format?.Trim()));
                                        if (searchProfile != null)
                                        {
                                            if (TryParseProfileAttributeId(searchProfile.Id, out WSProfileAttributeID attrId))
                                            {
                                                // Format placeholders are {0} for the database, {1}
                                                // for the number and {2} for the version, which is
                                                // empty when ver is 0. For example, "{0}_{1}" with
                                                // database "OLD" and num 42 gives "OLD_42". A
                                                // malformed format throws, and DoTranslate turns
                                                // that into a null result.
                                                string attrValue = string.Format(searchProfile.Format.Trim(), database, num, ver == 0 ? "" : ver.ToString());
                                                Log.Debug($"add profile search criteria, id: {attrId}, value: {attrValue}");

                                                profileAttributes.Add(new Dictionary<WSProfileAttributeID, string> { { attrId, attrValue } });
                                                target = conversion.Target;
                                            }
                                            else
                                            {
                                                Log.Warn("skipped, invalid profile attribute id value " + searchProfile.Id + " in configure file");
                                            }
                                        }
                                        else if (search.Profiles.Length == 2)
                                        {
                                            if (!TryParseProfileAttributeId(search.Profiles[0].Id, out WSProfileAttributeID attrId1))
                                            {
                                                Log.Warn("skipped, invalid profile attribute id value " + search.Profiles[0].Id + " in configure file");
                                            }
                                            else if (!TryParseProfileAttributeId(search.Profiles[1].Id, out WSProfileAttributeID attrId2))
                                            {
                                                Log.Warn("skipped, invalid profile attribute id value " + search.Profiles[1].Id + " in configure file");
                                            }
                                            else
                                            {
                                                // The two ids may appear in either order: whichever
                                                // is in the 27–40 range gets the database name, and
                                                // whichever is in 41–44 gets the number as text.
                                                if ((int)attrId1 >= FIRST_DYNAMIC_ATTR_ID && (int)attrId1 <= LAST_DYNAMIC_ATTR_ID)
                                                {
                                                    if ((int)attrId2 >= FIRST_CUSTOM_ATTR_ID && (int)attrId2 <= LAST_CUSTOM_ATTR_ID)
                                                    {
                                                        Log.Debug($"add profile search criteria, database - id: {attrId1}, value: {database}, num - id: {attrId2}, value: {num}");
                                                        profileAttributes.Add(new Dictionary<WSProfileAttributeID, string> { { attrId1, database }, { attrId2, num.ToString() } });
                                                        target = conversion.Target;
                                                    }
                                                    else
                                                    {
                                                        Log.Warn($"skipped, invalid custom attribute id value {attrId2} in configure file");
                                                    }
                                                }
                                                else if ((int)attrId1 >= FIRST_CUSTOM_ATTR_ID && (int)attrId1 <= LAST_CUSTOM_ATTR_ID)
                                                {
                                                    if ((int)attrId2 >= FIRST_DYNAMIC_ATTR_ID && (int)attrId2 <= LAST_DYNAMIC_ATTR_ID)
                                                    {
                                                        Log.Debug($"add profile search criteria, database - id: {attrId2}, value: {database}, num - id: {attrId1}, value: {num}");
                                                        profileAttributes.Add(new Dictionary<WSProfileAttributeID, string> { { attrId2, database }, { attrId1, num.ToString() } });
                                                        target = conversion.Target;
                                                    }
                                                    else
                                                    {
                                                        Log.Warn($"skipped, invalid custom attribute id value {attrId2} in configure file");
                                                    }
                                                }
                                                else
                                                {
                                                    Log.Warn($"skipped, invalid custom attribute id value {attrId1} in configure file");
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // When neither pass produced anything, the failure is logged and null is returned.
            if (profileAttributes.Any() && target != null)
            {
                Log.Debug($"need to resolve document via profile searching, criteria count: {profileAttributes.Count}");
                return new NrlTranslationResult
                {
                    Resolved = false,
                    SourceDatabase = database,
                    SourceNumber = num,
                    TargetDatabase = target.DatabaseName,
                    TargetNumber = num,
                    TargetServer = target.ServerName,
                    ProfileSearches = profileAttributes.ToArray()
                };
            }

            Log.Warn($"failed to translate document {database}_{num}");
            return null;
        }

        /// <summary>
        /// Succeeds only for non-empty integer text whose value is a defined member of
        /// WSProfileAttributeID. "abc", "" or an undefined number return false with attrId left at
        /// its default, and any exception is swallowed as false.
        /// </summary>
        private bool TryParseProfileAttributeId(string id, out WSProfileAttributeID attrId)
        {
            attrId = default(WSProfileAttributeID);
            bool result = false;

            try
            {
                int iAttrId;
                if (!string.IsNullOrEmpty(id) && int.TryParse(id, out iAttrId) && Enum.IsDefined(typeof(WSProfileAttributeID), iAttrId))
                {
                    attrId = (WSProfileAttributeID)Enum.ToObject(typeof(WSProfileAttributeID), iAttrId);
                    result = true;
                }
            }
            catch
            {
            }

            return result;
        }

        /// <summary>
        /// Folders ignore ranges, offsets, searches and ver. The folder number is kept, and the
        /// first conversion with a non-empty target database decides the result.
        /// </summary>
        private NrlTranslationResult OnTranslateFolder(NrlTranslation config, string database, long num, long ver)
        {
            if (config?.Databases?.Any() != true)
            {
                Log.Warn("abort nrl translation, reason: empty database collection in configure file");
                return null;
            }

            NrlTranslationResult result = null;
            foreach (var db in config.Databases)
            {
                if (database.Equals(db.OldDatabaseName, StringComparison.OrdinalIgnoreCase))
                {
                    // This continue is the only way a later entry with the same name gets checked.
                    // Once an entry has conversions, the outer break below ends the search even if
                    // none of them had a target, leaving null.
                    if (db.Conversions?.Any() != true)
                    {
                        Log.Warn($"skipped, missing conversion for database '{database}' in configure file");
                        continue;
                    }

                    foreach (var conversion in db.Conversions)
                    {
                        if (string.IsNullOrEmpty(conversion.Target?.DatabaseName))
                        {
                            continue;
                        }
                        result = new NrlTranslationResult
                        {
                            Resolved = true,
                            SourceDatabase = database,
                            SourceNumber = num,
                            TargetDatabase = conversion.Target.DatabaseName,
                            TargetNumber = num,
                            TargetServer = conversion.Target.ServerName
                        };
                        Log.Debug($"resolved folder {num}, source: {database}, target: {result.TargetDatabase}");
                        break;
                    }
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Search order: LocalApplicationData\weldaVo\Work\Configs, then ApplicationData at the
        /// same relative path, then a recursive search under the parent of this assembly's
        /// directory, then Work under that directory's grandparent. Returns an empty string when
        /// none exists.
        /// </summary>
        protected virtual string GetExistingConfigureFile()
        {
            string path = Path.Combine(VelveMexEnvironment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "weldaVo\\Work\\Configs\\", CONFIG_FILE_NAME);
            if (VelveMexFile.Exists(path))
            {
                return path;
            }

            path = Path.Combine(VelveMexEnvironment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "weldaVo\\Work\\Configs\\", CONFIG_FILE_NAME);
            if (VelveMexFile.Exists(path))
            {
                return path;
            }

            var driver = VelveMexDirectoryInfo.CreateInstance(Assembly.GetExecutingAssembly().GetDirectoryName()).Parent;

            // When several copies are found, the one with the latest write time is chosen. On
            // equal times, the first one enumerated is kept.
            var files = driver.GetFiles(CONFIG_FILE_NAME, SearchOption.AllDirectories);
            if (files?.Any() == true)
            {
                var current = DateTime.MinValue;
                foreach (var file in files)
                {
                    if (file.LastWriteTime > current)
                    {
                        current = file.LastWriteTime;
                        path = file.FullName;
                    }
                }

                if (VelveMexFile.Exists(path))
                {
                    return path;
                }
            }

            // Exceptions here, such as a missing grandparent directory, surface in DoTranslate and
            // become a null result.
            path = Path.Combine(driver.Parent.FullName, "Work", CONFIG_FILE_NAME);
            if (VelveMexFile.Exists(path))
            {
                return path;
            }

            return string.Empty;
        }

        /// <summary>
        /// Replaceable factory for obtaining the INrlTranslator; GetExistingConfigureFile is
        /// virtual so a subclass can point to another file.
        /// </summary>
        public static Func<INrlTranslator> CreateInstance { get; set; } = () => new NrlTranslator();
    }
}
