/*
 * Wraps one Thread behind IWThreadWrapper, built through factory methods: GetInstance takes a
 * parameterless delegate and Create a parameterized one, and Start(object) works only for threads
 * built by Create.
 */
using System.Threading;

using Log = weldaVo.Utilities.Log;

namespace iwWCS
{
    public class WThreadWrapper : IWThreadWrapper
    {
        /// <summary>
        /// Created once in the constructor; a Thread can be started only once, so each wrapper runs
        /// a single time.
        /// </summary>
        readonly Thread m_Thread;

        /// <summary>
        /// Creates a new instance of the WThreadWrapper class.
        /// </summary>
        public static IWThreadWrapper GetInstance(ThreadStart start)
        {
            return new WThreadWrapper(start);
        }

        private WThreadWrapper(ThreadStart start)
        {
            m_Thread = new Thread(start);
        }

        public static IWThreadWrapper Create(ParameterizedThreadStart start)
        {
            return new WThreadWrapper(start);
        }

        private WThreadWrapper(ParameterizedThreadStart start)
        {
            m_Thread = new Thread(start);
        }

        public void Start()
        {
            m_Thread.Start();
        }

        public virtual void Start(object parameter)
        {
            m_Thread.Start(parameter);
        }
    }
}
