using System.Collections;

namespace weldaVo.IWInterfaces
{
    /// <summary>A list of documents.</summary>
    public interface IWDocuments : IEnumerable
    {
        int Count { get; }
    }
}
