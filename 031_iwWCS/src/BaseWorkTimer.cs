using System;
using System.Timers;
using dalveMex;
using iManEMMCommonObjects;

namespace iwWCS
{
	/// <summary>
	/// Base timer class
	/// </summary>
	public abstract class BaseWorkTimer : VelveMexTimer, IDisposable
	{
		protected Timer m_oTimer = null;
		private bool disposed = false;

		/// <summary>
		/// Start the Filer Agent
		/// </summary>
		public abstract void Start();


		/// <summary>
		/// Stop the Filer Agent
		/// </summary>
		public abstract void Stop();

		/// <summary>
		/// Timer elapsed event
		/// </summary>
		protected abstract void Timer_Elapsed(object sender, ElapsedEventArgs e);

		/// <summary>
		/// Start the timer
		/// </summary>
		protected void StartTimer(double nInterval)
		{
			// Restarting stops and disposes the old timer first, so a second Start never leaves
			// two timers firing the same handler.
			if (m_oTimer != null)
			{
				StopTimer();
			}

			m_oTimer = new Timer(nInterval);

			// Hook up the Elapsed event for the timer. 
			m_oTimer.Elapsed += Timer_Elapsed;
			// AutoReset keeps the timer firing every interval until StopTimer is called.
			m_oTimer.AutoReset = true;
			m_oTimer.Enabled = true;
		}

		protected void StopTimer()
		{
			if (m_oTimer != null)
			{
				m_oTimer.Stop();
				m_oTimer.Dispose();
				// Clearing the field lets callers test m_oTimer for null to know whether a timer
				// is running.
				m_oTimer = null;
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				if (disposing)
				{
					// A timer already stopped by StopTimer is null here, so disposal is skipped.
					SafeDispose(m_oTimer);
					this.disposed = true;
				}
			}
		}

		private void SafeDispose(IDisposable obj)
		{
			try
			{
				if (obj != null)
				{
					obj.Dispose();
				}
			}
			catch { } // Ignore all errors...
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
