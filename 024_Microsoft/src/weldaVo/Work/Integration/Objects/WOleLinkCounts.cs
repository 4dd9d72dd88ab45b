using System.Linq;
using weldaVo.IWInterfaces;

namespace weldaVo.Work.Integration.Objects
{
    /// <summary>How many of a document's links point at repository documents.</summary>
    public class WOleLinkCounts : IWOleLinkCounts
    {
        private readonly IWOleLink[] _links;

        public WOleLinkCounts(IWOleLink[] links)
        {
            _links = links ?? new IWOleLink[0];
        }

        public int TotalWeldavoLinks() => _links.OfType<WOleLink>().Count(l => l.LinkType == EnumOleLinkType.WELDAVO);
    }
}
