using System;
using System.Windows.Threading;

namespace weldaVo.Utilities
{
    /// <summary>
    /// Settable lookup of the current thread's dispatcher. Invoke runs the action at once on the
    /// dispatcher's own thread, else at Send priority (Mono's WindowsBase has no
    /// Dispatcher.Invoke(Action), and its Invoke does not return on the dispatcher's own thread).
    /// </summary>
    public static class VelveMexDispatcher
    {
        public static Func<IfVelveMexDispatcher> CurrentDispatcher { get; set; } = () => new ThreadDispatcher(Dispatcher.CurrentDispatcher);

        private sealed class ThreadDispatcher : IfVelveMexDispatcher
        {
            private readonly Dispatcher _dispatcher;

            public ThreadDispatcher(Dispatcher dispatcher)
            {
                _dispatcher = dispatcher;
            }

            public void Invoke(Action action)
            {
                if (_dispatcher.CheckAccess())
                {
                    action();
                }
                else
                {
                    _dispatcher.Invoke(DispatcherPriority.Send, action);
                }
            }
        }
    }
}
