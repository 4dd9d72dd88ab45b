using System;
using System.Windows.Forms;

namespace weldaVo.Utilities
{
    /// <summary>
    /// <see cref="VelveMexScheduler"/> over a WinForms timer: Tick runs on the thread that owns
    /// the message loop, as Office add-in code needs.
    /// </summary>
    public class WScheduler : VelveMexScheduler
    {
        private readonly Timer _timer = new Timer();

        public int Interval
        {
            get => _timer.Interval;
            set => _timer.Interval = value;
        }

        public event EventHandler Tick
        {
            add => _timer.Tick += value;
            remove => _timer.Tick -= value;
        }

        public void Start() => _timer.Start();
        public void Stop() => _timer.Stop();
        public void Dispose() => _timer.Dispose();
    }
}
