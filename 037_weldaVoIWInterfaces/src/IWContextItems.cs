/*
 * A bag of values keyed by name that is handed to commands. Values can be added, looked up as an
 * item or as a raw object, removed, cleared, and merged from another bag with Append.
 */
namespace weldaVo.IWInterfaces
{
    /// <summary>Named values handed to a command.</summary>
    public interface IWContextItems
    {
        IWContextItem ItemByName(string name);
        void Add(string name, object value);
        void Clear();
        object ObjectByName(string name);
        void RemoveByName(string name);
        void Clear(string key);
        void Append(IWContextItems items);
    }
}
