/*
 * Keeps one link source path with the distinct ids of its instances, plus a settable link type and
 * a state that starts as a new WOleLinkState.
 */
using System.Collections.Generic;
using weldaVo.IWInterfaces;

namespace weldaVo.Work.Integration.Objects
{
    /// <summary>One link source of a document and the link instances (objects, fields) that show it.</summary>
    public class WOleLink : IWOleLink
    {
        private readonly List<string> _instances = new List<string>();

        public WOleLink(string sourceFullName)
        {
            SourceFullName = sourceFullName;
        }

        public string SourceFullName { get; }
        public IEnumerable<string> LinkInstances => _instances;
        public IWOleLinkState LinkState { get; set; } = new WOleLinkState();
        public EnumOleLinkType LinkType { get; set; }

        internal void AddInstance(string linkId)
        {
            // Repeated ids are skipped, but the match is case-sensitive, so ids that differ only
            // in case are both kept.
            if (!_instances.Contains(linkId))
                _instances.Add(linkId);
        }
    }
}
