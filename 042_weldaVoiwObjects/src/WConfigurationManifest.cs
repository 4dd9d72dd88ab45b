using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// The changes to make to the local configuration files after new ones were staged: written
    /// next to the staged files as ConfigurationManifest.json, a list of {type, path} entries.
    /// </summary>
    public class WConfigurationManifest
    {
        public const string FileName = "ConfigurationManifest.json";

        /// <summary>One change: what to do with which local file.</summary>
        public class Entry
        {
            public WConfigurationManifestEntryTypes Type { get; set; }
            public string Path { get; set; }
        }

        public List<Entry> Entries { get; } = new List<Entry>();

        public void AddEntry(WConfigurationManifestEntryTypes type, string path)
        {
            Entries.Add(new Entry { Type = type, Path = path });
        }

        /// <summary>Writes the manifest into the staging folder, creating the folder when needed.</summary>
        public void SaveConfigurationManifest(string stagingFolderPath)
        {
            Directory.CreateDirectory(stagingFolderPath);
            File.WriteAllText(Path.Combine(stagingFolderPath, FileName), JsonConvert.SerializeObject(Entries, Formatting.Indented));
        }
    }
}
