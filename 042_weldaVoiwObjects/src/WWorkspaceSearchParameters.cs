using System.Collections;
using System.Collections.Generic;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>The attributes and values of a workspace search, in the order they were added.</summary>
    public class WWorkspaceSearchParameters : IWWorkspaceSearchParameters
    {
        private readonly List<IWWorkspaceSearchParameter> _items = new List<IWWorkspaceSearchParameter>();

        public void Add(WWorkspaceSearchAttributeID attribute, string value) => _items.Add(new WWorkspaceSearchParameter(attribute, value));

        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }
}
