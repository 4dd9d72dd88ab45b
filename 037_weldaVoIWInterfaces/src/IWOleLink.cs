using System.Collections.Generic;

namespace weldaVo.IWInterfaces
{
    /// <summary>An OLE link in a document and its source.</summary>
    public interface IWOleLink
    {
        IEnumerable<string> LinkInstances { get; }
        IWOleLinkState LinkState { get; }
        string SourceFullName { get; }
    }
}
