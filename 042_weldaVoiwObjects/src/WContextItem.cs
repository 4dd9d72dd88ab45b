/*
 * Pairs a name with any value; both are set once by the constructor and never change.
 */
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>A named value.</summary>
    public class WContextItem : IWContextItem
    {
        public WContextItem(string name, object value)
        {
            Name = name;
            Object = value;
        }

        public string Name { get; }

        public object Object { get; }
    }
}
