/*
 * An immutable pair of search attribute and value, fixed at construction; WFolderSearchParameters
 * creates one per Add call.
 */
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>One attribute and value of a folder search.</summary>
    public class WFolderSearchParameter : IWFolderSearchParameter
    {
        public WFolderSearchParameter(WFolderSearchAttributeID attribute, string value)
        {
            Attribute = attribute;
            Value = value;
        }

        public WFolderSearchAttributeID Attribute { get; }

        public string Value { get; }
    }
}
