using System;

namespace weldaVo.Utilities
{
    /// <summary>A thread's dispatcher, as <see cref="VelveMexDispatcher"/> gives it.</summary>
    public interface IfVelveMexDispatcher
    {
        /// <summary>Runs the action on the dispatcher's thread and waits for it.</summary>
        void Invoke(Action action);
    }
}
