/*
 * Pairs one workspace search attribute with its value. Both are set once in the constructor and
 * are read-only afterwards.
 */
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>One attribute and value of a workspace search.</summary>
    public class WWorkspaceSearchParameter : IWWorkspaceSearchParameter
    {
        public WWorkspaceSearchParameter(WWorkspaceSearchAttributeID attribute, string value)
        {
            Attribute = attribute;
            Value = value;
        }

        public WWorkspaceSearchAttributeID Attribute { get; }

        public string Value { get; }
    }
}
