using System;
using System.Windows.Threading;

namespace weldaVo.Utilities
{
    /// <summary>Settable lookup of the current thread's dispatcher.</summary>
    public static class VelveMexDispatcher
    {
        public static Func<Dispatcher> CurrentDispatcher { get; set; } = () => Dispatcher.CurrentDispatcher;
    }
}
