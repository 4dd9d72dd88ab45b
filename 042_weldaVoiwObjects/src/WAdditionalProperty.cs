/*
 * Wraps one text value, which the constructor sets and Value can change later.
 */
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>One additional property.</summary>
    public class WAdditionalProperty : IWAdditionalProperty
    {
        public WAdditionalProperty(string value)
        {
            Value = value;
        }

        public string Value { get; set; }
    }
}
