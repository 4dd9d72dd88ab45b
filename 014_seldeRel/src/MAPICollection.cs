/*
 * Typed, read-only enumerable built from an untyped array, such as one returned by a MAPI call.
 * Create is the only way to build it, and the constructor copies the matching elements once.
 */
using System;
using System.Collections.Generic;

namespace seldeRel
{
    public class MAPICollection<T> : IMAPICollection<T>
    {
        private readonly List<T> listMAPIObjects = new List<T>();

        private MAPICollection(object itemsArray)
        {
            try
            {
                Array itemArrays = itemsArray as Array;
                // A value that is not an array, or an empty array, leaves the collection empty.
                if (itemArrays != null && itemArrays.GetLength(0) > 0)
                {
                    foreach (var item in itemArrays)
                    {
                        // Elements that are not of type T are skipped silently. If enumeration
                        // throws, the error is logged and the items copied so far are kept.
                        if (item is T)
                        {
                            T itemObject = (T)item;
                            listMAPIObjects.Add(itemObject);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                weldaVo.iwObjects.WProdCloudLog.PublishException(weldaVo.Utilities.ExceptionType.Error, e, e.Message);
            }
        }

        public int Count => listMAPIObjects.Count;

        public static IMAPICollection<T> Create(object itemsArray)
        {
            return new MAPICollection<T>(itemsArray);
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return listMAPIObjects.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return listMAPIObjects.GetEnumerator();
        }
    }
}
