/*
 * An enumerable server collection with Count, lookup by index or by id, and Add.
 */
using System.Collections;

namespace weldaVo.IWInterfaces
{
    /// <summary>The servers the application knows.</summary>
    public interface IWWeldaVoServers : IEnumerable
    {
        int Count { get; }
        IWWeldaVoServer Item(int index);
        void Add(IWWeldaVoServer server);
        IWWeldaVoServer ItemByID(string id);
    }
}
