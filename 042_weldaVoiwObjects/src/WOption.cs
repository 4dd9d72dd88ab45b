/*
 * Pairs a group name, fixed at construction, with its own value collection, which starts empty.
 */
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>A named group of option values.</summary>
    public class WOption : IWOption
    {
        public WOption(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public IWOptionKeys OptionNameValueCollection { get; } = new WOptionKeys();
    }
}
