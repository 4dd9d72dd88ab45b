using System;
using System.Threading;

namespace weldaVo.TestSupport
{
    /// <summary>Waiting in tests for what another thread or process does.</summary>
    public static class Wait
    {
        /// <summary>Waits until the condition holds (at most the given time); whether it does.</summary>
        public static bool Until(Func<bool> condition, int milliseconds = 30000)
        {
            for (int waited = 0; !condition(); waited += 100)
            {
                if (waited >= milliseconds)
                {
                    return false;
                }
                Thread.Sleep(100);
            }
            return true;
        }
    }
}
