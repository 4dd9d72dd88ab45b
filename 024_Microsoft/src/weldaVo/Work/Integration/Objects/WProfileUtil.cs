using System;
using weldaVo.IWInterfaces;

namespace weldaVo.Work.Integration.Objects
{
    /// <summary>Profile attributes as custom document properties: their value types and names.</summary>
    public static class WProfileUtil
    {
        /// <summary>Document and version numbers are numbers, dates and times are dates, the rest text.</summary>
        public static Type GetProfileAttributeDataType(WSProfileAttributeID attributeID)
        {
            switch (attributeID)
            {
                case WSProfileAttributeID.imProfileDocNum:
                case WSProfileAttributeID.imProfileVersion:
                case WSProfileAttributeID.docNumber:
                case WSProfileAttributeID.version:
                    return typeof(int);
            }
            string name = attributeID.ToString();
            if (name.IndexOf("date", StringComparison.OrdinalIgnoreCase) >= 0 || name.EndsWith("Time", StringComparison.OrdinalIgnoreCase))
                return typeof(DateTime);
            return typeof(string);
        }

        /// <summary>The attribute a property name stands for (its enum name, in any case), or null.</summary>
        public static WSProfileAttributeID? GetProfileAttributeValueByName(string name)
        {
            if (!string.IsNullOrEmpty(name) && !int.TryParse(name, out _) && Enum.TryParse(name, true, out WSProfileAttributeID id) && id != WSProfileAttributeID.none)
                return id;
            return null;
        }
    }
}
