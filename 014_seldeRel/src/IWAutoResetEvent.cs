/*
 * Two small utilities. The first forwards waits and signals to an AutoResetEvent and has a
 * replaceable static factory. The second is an ordered list of distinct, non-empty strings that
 * tracks the length of its semicolon-joined form as items are added.
 */
using System.Linq;

namespace seldeRel
{
    /// <summary>
    /// Wraps an AutoResetEvent behind IfVelveMexAutoResetEvent so waits and signals can be replaced
    /// through CreateInstance.
    /// </summary>
    public class VelveMexAutoResetEvent : IfVelveMexAutoResetEvent
    {
        public System.Threading.AutoResetEvent AutoResetEvent { get; set; }

        public VelveMexAutoResetEvent(System.Threading.AutoResetEvent o)
        {
            AutoResetEvent = o;
        }

        public bool WaitOne()
        {
            return AutoResetEvent.WaitOne();
        }

        /// <summary>
        /// Returns false if the timeout elapses before the event is signalled.
        /// </summary>
        public bool WaitOne(int nMilliSeconds)
        {
            return AutoResetEvent.WaitOne(nMilliSeconds);
        }

        public void Set()
        {
            AutoResetEvent.Set();
        }

        public void Reset()
        {
            AutoResetEvent.Reset();
        }

        /// <summary>
        /// The default factory wraps a new AutoResetEvent with the given initial state. Assigning
        /// another delegate changes what every caller of CreateInstance receives.
        /// </summary>
        public static System.Func<bool, IfVelveMexAutoResetEvent> CreateInstance { get; set; } = (bool initialState) => new VelveMexAutoResetEvent(new System.Threading.AutoResetEvent(initialState));
    }

    public class StringBuilderList
    {
        private readonly System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();

        private int nLength = 0;


        public void Add(string sValue)
        {
            // Null, empty and case-insensitive duplicate values are ignored, so adding "AB" after
            // "ab" changes nothing.
            if (!string.IsNullOrEmpty(sValue) && !Contains(sValue))
            {
                list.Add(sValue);
                // Count already includes the new item, so a separator is counted from the second
                // item on. Adding "ab" gives 2, then adding "cde" gives 2 + 3 + 1 = 6, the length
                // of "ab;cde".
                nLength += (sValue.Length + ((Count > 1) ? 1 : 0));
            }
        }

        public bool Contains(string sValue)
        {
            return list.Contains(sValue, System.StringComparer.InvariantCultureIgnoreCase);
        }

        public int Length { get => nLength; }

        public int Count { get => list.Count; }

        public override string ToString()
        {
            return (string.Join(";", list.ToArray()));
        }

        public string ToString(char delimiter)
        {
            return (string.Join(delimiter.ToString(), list.ToArray()));
        }

        public string[] ToArray()
        {
            return list.ToArray();
        }
    }
}
