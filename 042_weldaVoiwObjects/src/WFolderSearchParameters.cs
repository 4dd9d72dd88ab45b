using System.Collections;
using System.Collections.Generic;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>The attributes and values of a folder search, in the order they were added.</summary>
    public class WFolderSearchParameters : IWFolderSearchParameters
    {
        private readonly List<IWFolderSearchParameter> _items = new List<IWFolderSearchParameter>();

        public void Add(WFolderSearchAttributeID attribute, string value) => _items.Add(new WFolderSearchParameter(attribute, value));

        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }
}
