/*
 * Keeps the configuration files the server lists in insertion order and returns subsets by
 * category; a filter builds a new collection that shares the same items and leaves this one
 * unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>The configuration files the server lists.</summary>
    public class WConfigFileInfos : IWConfigFileInfos
    {
        private readonly List<IWConfigFileInfo> _items = new List<IWConfigFileInfo>();

        public int Count => _items.Count;

        public void AddItem(IWConfigFileInfo fileInfo) => _items.Add(fileInfo);

        /// <summary>The files whose server type names the category (e.g. type "EmailTemplate").</summary>
        public IWConfigFileInfos FilterByCategory(ConfigFileCategory category)
        {
            var result = new WConfigFileInfos();
            foreach (IWConfigFileInfo item in _items)
            {
                // Only WConfigFileInfo items carry a type here; any other implementation gives
                // null and is left out. Case is ignored, so type "emailtemplate" matches a
                // category named EmailTemplate.
                if (string.Equals((item as WConfigFileInfo)?.type, category.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    result.AddItem(item);
                }
            }
            return result;
        }

        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }
}
