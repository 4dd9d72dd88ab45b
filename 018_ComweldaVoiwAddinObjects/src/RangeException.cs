using System;

namespace Com.weldaVo.iwAddinObjects
{
    /// <summary>Thrown when a collection is asked for an item outside its range.</summary>
    public class RangeException : ArgumentOutOfRangeException
    {
        public enum RangeErrors
        {
            iwInvalidIndex
        }

        public RangeException(RangeErrors error)
            : base("index", "the index is outside the collection (" + error + ")")
        {
        }
    }
}
