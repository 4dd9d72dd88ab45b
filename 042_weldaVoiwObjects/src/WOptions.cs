using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;

namespace weldaVo.iwObjects
{
    /// <summary>Option groups by name (e.g. "common", "audit"), each a set of named values.</summary>
    public class WOptions : IWOptions
    {
        private readonly List<WOption> _items = new List<WOption>();
        private readonly List<string> _fromFiles = new List<string>();
        private string _filesRead;

        public int Count => _items.Count;

        public IWOption ItemByName(string name) => _items.FirstOrDefault(o => string.Equals(o.Name, name, StringComparison.OrdinalIgnoreCase));

        /// <summary>Adds the group of option values, replacing a group of the same name.</summary>
        public void Add(WOption option)
        {
            Remove(option.Name);
            _items.Add(option);
        }

        /// <summary>Removes the group of the name; false when there is none.</summary>
        public bool Remove(string name) => _items.RemoveAll(o => string.Equals(o.Name, name, StringComparison.OrdinalIgnoreCase)) > 0;

        /// <summary>
        /// Reads the option groups of the XML files in the folder when the files changed since the
        /// last read: &lt;options&gt;&lt;option name="group"&gt;&lt;key name="name"&gt;value&lt;/key&gt;…
        /// (other files hold none). Groups the files no longer hold go; groups added by a caller
        /// stay unless a file holds one of the same name.
        /// </summary>
        public void Load(string folder)
        {
            string[] files = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.xml").OrderBy(f => f, StringComparer.OrdinalIgnoreCase).ToArray() : new string[0];
            string filesRead = string.Join("|", files.Select(f => f + "@" + File.GetLastWriteTimeUtc(f).Ticks));
            lock (_fromFiles)
            {
                if (filesRead == _filesRead)
                {
                    return;
                }
                _filesRead = filesRead;
                _fromFiles.ForEach(name => Remove(name));
                _fromFiles.Clear();
                foreach (string file in files)
                {
                    try
                    {
                        foreach (XElement group in XDocument.Load(file).Root.Elements("option"))
                        {
                            var option = new WOption((string)group.Attribute("name"));
                            foreach (XElement key in group.Elements("key"))
                            {
                                ((WOptionKeys)option.OptionNameValueCollection).Add((string)key.Attribute("name"), key.Value);
                            }
                            Add(option);
                            _fromFiles.Add(option.Name);
                        }
                    }
                    catch (Exception ex) when (ex is IOException || ex is XmlException || ex is UnauthorizedAccessException)
                    {
                        // Read again at the next use (the agent may be writing the file).
                        _filesRead = null;
                        Log.Warn("cannot read the options file " + file, ex);
                    }
                }
            }
        }
    }
}
