using System;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;
using Com.weldaVo.IWAddinInterfaces;
using weldaVo.iwObjects;


namespace Com.weldaVo.iwAddinObjects
{
    /// <summary>
    /// This class is a collection object the contains all IWAddinFile objects
    /// </summary>
    [Serializable]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [DefaultMember("Count")]
    [Guid("BE794A35-0E46-4DF4-B331-2EBA8D48E13E")]
    public class WAddinFiles : IWAddinFiles, IEnumerable
    {
        private ArrayList m_aFiles;
        private Hashtable m_aFilesHash;

        /// <summary>
        /// Constructor
        /// </summary>
        public WAddinFiles()
        {
            m_aFiles = new ArrayList();
            m_aFilesHash = new Hashtable();
        }

        /// <summary>
        /// This method searches the collection for the IWAddinFile object with the passed
        /// index.  This method is zero based
        /// </summary>
        /// <param name="index">Index of the requested weldaVo Work file</param>
        /// <returns>weldaVo Work File at index.</returns>
        public IWAddinFile ItemByIndex(int index)
        {
            // Only the upper bound is checked; a negative index fails inside ArrayList.
            if (index >= m_aFiles.Count)
            {
                throw new RangeException(RangeException.RangeErrors.iwInvalidIndex);
            }
            return (IWAddinFile)m_aFiles[index];
        }

        /// <summary>
        /// This method seraches the collection of IWAddinFile objects with the requested name.
        /// Name is the filename of the document, including extension.
        /// </summary>
        /// <param name="name">Name to search for. </param>
        /// <returns>weldaVo Work document that matches the name</returns>
        public IWAddinFile ItemByName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            // Lookups ignore case and surrounding spaces because keys are stored lowercased.
            string sVal = name.Trim().ToLowerInvariant();
            if (this.m_aFilesHash.Contains(sVal))
            {
                return (IWAddinFile)m_aFilesHash[sVal];
            }
            return null;
        }

        /// <summary>
        /// Add a new IWAddinFile object to the collection
        /// </summary>
        /// <param name="oWSOpenFile">IWAddinFile object to add</param>
        public void Add(IWAddinFile oWSOpenFile)
        {
            // Files without a name cannot be keyed and are silently ignored.
            if (oWSOpenFile == null || string.IsNullOrEmpty(oWSOpenFile.Name))
            {
                return;
            }
            // The key is not trimmed, unlike lookups, so a name with surrounding spaces cannot be
            // found by ItemByName.
            string name = oWSOpenFile.Name.ToLowerInvariant();

            // A second file with the same name, in any case, is dropped and the first kept.
            if (!m_aFilesHash.ContainsKey(name))
            {
                m_aFiles.Add(oWSOpenFile);
                m_aFilesHash.Add(name, oWSOpenFile);
            }
        }

        /// <summary>
        /// This method removes the IWAddinFile by name
        /// </summary>
        /// <param name="name">Name of the file to remove</param>
        public void RemoveByName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            string sVal = name.Trim().ToLowerInvariant();
            if (m_aFilesHash.ContainsKey(sVal))
            {
                // The key is removed first; the list removal then takes the first entry whose name
                // matches ignoring case, which the unique keys make the one stored.
                m_aFilesHash.Remove(sVal);
                for (int i = 0; i < m_aFiles.Count; i++)
                {
                    IWAddinFile oWSOpenFile = m_aFiles[i] as IWAddinFile;
                    if (string.Compare(oWSOpenFile.Name, sVal, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        m_aFiles.Remove(oWSOpenFile);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// remove a file given a IWAddinFile object
        /// </summary>
        /// <param name="element"></param>
        public void RemoveByObject(object element)
        {
            IWAddinFile oWSOpenFile = element as IWAddinFile;
            if (oWSOpenFile == null)
            {
                return;
            }
            // Uses reference equality, so an equal-named but different object is not removed.
            if (m_aFiles.Contains(element))
            {
                m_aFilesHash.Remove(oWSOpenFile.Name.ToLowerInvariant());
                m_aFiles.Remove(element);
            }
        }

        /// <summary>
        /// Remove an weldaVo Work document by the nIndex passed.  This method is zero-based.
        /// </summary>
        /// <param name="index">Index to remove</param>
        public void RemoveByIndex(int index)
        {
            if (index >= m_aFiles.Count)
            {
                throw new RangeException(RangeException.RangeErrors.iwInvalidIndex);
            }
            IWAddinFile oWSOpenFile = m_aFiles[index] as IWAddinFile;
            if (oWSOpenFile != null)
            {
                // Both stores are updated together so Count and name lookups stay in step.
                m_aFilesHash.Remove(oWSOpenFile.Name.ToLowerInvariant());
                m_aFiles.RemoveAt(index);
            }
        }

        /// <summary>
        /// This method clears the collection, setting the count to zero
        /// </summary>
        public void Clear()
        {
            // Both stores are cleared so no stale name blocks a later Add.
            m_aFilesHash.Clear();
            m_aFiles.Clear();
        }

        /// <summary>
        /// Returns the number of IWAddinFile objects contained in the collection
        /// </summary>
        /// <value>The count property is read-only.</value>
        /// <returns>Count of the documents within the collection</returns>
        public int Count
        {
            get
            {
                return m_aFiles.Count;
            }
        }

        /// <summary>
        /// Returns the enumerator for the array list
        /// </summary>
        /// <returns>IEnumerator.</returns>
        public IEnumerator GetEnumerator()
        {
            // The list keeps insertion order; changing the collection while enumerating throws.
            return m_aFiles.GetEnumerator();
        }
    }
}
