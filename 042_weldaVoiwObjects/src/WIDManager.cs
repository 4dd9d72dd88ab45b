using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>Reads what an object id tells by itself: "DB!123.4" is in library DB.</summary>
    public static class WIDManager
    {
        /// <summary>An object with the id and the library the id names.</summary>
        public static IWObject GetPartialObjectInfoFromID(string id)
        {
            IWObject wObject = new WObject(null, id);
            GetPartialObjectInfoFromID(ref wObject);
            return wObject;
        }

        /// <summary>Fills in the library of an object that has an id but no library.</summary>
        public static void GetPartialObjectInfoFromID(ref IWObject wObject)
        {
            if (wObject != null && string.IsNullOrEmpty(wObject.Database))
            {
                wObject.Database = DatabaseOf(wObject.ID);
            }
        }

        /// <summary>The library part of an id ("DB!123.4" gives "DB"), or null.</summary>
        public static string DatabaseOf(string id)
        {
            int bang = id?.IndexOf('!') ?? -1;
            return bang > 0 ? id.Substring(0, bang) : null;
        }
    }
}
