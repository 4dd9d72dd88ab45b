/*
 * Serializes server access across processes with a semaphore named by MUTEX_OBJECT: Lock opens or
 * creates it on first call and waits for a slot, Release returns one, and Dispose closes the
 * handle. Each successful Lock needs one Release.
 */
using System;
using System.Threading;

using weldaVo.Utilities;

namespace weldaVo.iwAgent
{
	public class WAgentServerAccessLock : IDisposable
	{
		private bool disposedValue;
		private const string MUTEX_OBJECT = "CA36C9E3-257A-4F29-A18B-A7DA5F0E5B7C";
		protected Semaphore Bouncer { get; set; } = null;

		public bool Lock(int timeout = 600000)
		{
			Log.TraceEnter();

			if (Bouncer == null)
			{
				Bouncer = new Semaphore(1, 5, MUTEX_OBJECT);
			}
			// Tries without waiting first, then blocks up to timeout milliseconds, which is ten
			// minutes by default.
			bool ret = Bouncer.WaitOne(0) || Bouncer.WaitOne(timeout);

			Log.TraceExit($"{ret}");

			return ret;
		}

		public void Release()
		{
			Bouncer?.Release(1);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					Bouncer?.Dispose();
					Bouncer = null;
				}
				disposedValue = true;
			}
		}

		public void Dispose()
		{
			// Do not change this code. Put clean-up code in 'Dispose(bool disposing)' method
			Dispose(disposing: true);
		}
	}
}
