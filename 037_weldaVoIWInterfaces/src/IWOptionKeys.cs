/*
 * Named option values, reachable by position through Count and ItemByIndex, or by name as a
 * context item or as a plain string.
 */
namespace weldaVo.IWInterfaces
{
    /// <summary>Named option values.</summary>
    public interface IWOptionKeys
    {
        int Count { get; }
        void Add(string name, string value);
        IWContextItem ItemByIndex(int index);
        IWContextItem ItemByName(string name);
        string ValueByName(string name);
    }
}
