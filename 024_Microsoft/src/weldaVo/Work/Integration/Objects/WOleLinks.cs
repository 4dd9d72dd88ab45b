using System;
using System.Collections.Generic;
using System.Linq;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;

namespace weldaVo.Work.Integration.Objects
{
    /// <summary>The links of a document grouped by source file.</summary>
    public class WOleLinks
    {
        private readonly List<WOleLink> _links = new List<WOleLink>();

        public static WOleLinks CreateInstance() => new WOleLinks();

        /// <summary>Adds a link instance under its source (the link id without its "!item" part); returns that source's link.</summary>
        public WOleLink AddLinkInstance(string linkId)
        {
            string source = FileUtil.JustFileOfLink(linkId);
            WOleLink link = _links.FirstOrDefault(l => string.Equals(l.SourceFullName, source, StringComparison.OrdinalIgnoreCase));
            if (link == null)
                _links.Add(link = new WOleLink(source));
            link.AddInstance(linkId);
            return link;
        }

        public IWOleLink[] ToArray() => _links.ToArray<IWOleLink>();
    }
}
