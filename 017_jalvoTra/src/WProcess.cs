/*
 * Wraps a System.Diagnostics.Process behind IWProcess, forwarding each property and call to the
 * held instance and disposing it once through the standard dispose pattern. Static delegates start
 * or look up processes and all build their results through CreateInstance, so replacing that one
 * delegate changes what every factory returns. The lookup helpers catch all exceptions and return
 * an empty array or null instead.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace jalvoTra
{
	[ExcludeFromCodeCoverage]
	public class WProcess : IWProcess, IDisposable
	{
		private Process Process { get; set; }
		public WProcess(Process proc) { this.Process = proc; }

		public IWProcessModule MainModule
		{
			get
			{
				// Each read creates a new wrapper around the current MainModule.
				return WProcessModule.CreateInstance(this.Process.MainModule);
			}
		}

		public int Id
		{
			get { return this.Process.Id; }
		}
		public int SessionId
		{
			get { return this.Process.SessionId; }
		}

		public IntPtr MainWindowHandle
		{
			get { return this.Process.MainWindowHandle; }
		}

		public DateTime ExitTime
		{
			get { return this.Process.ExitTime; }
		}

		public int ExitCode
		{
			get { return this.Process.ExitCode; }
		}

		public string MainWindowTitle
		{
			get { return this.Process.MainWindowTitle; }
		}
		public void Refresh()
		{
			this.Process.Refresh();
		}

		public string ProcessName
		{
			get { return this.Process.ProcessName; }
		}

		public void Kill()
		{
			this.Process.Kill();
		}

		public bool WaitForExit(int milliseconds)
		{
			return this.Process.WaitForExit(milliseconds);
		}

		public void WaitForExit()
		{
			this.Process.WaitForExit();
		}

		#region IDisposable Support
		private bool disposedValue = false;

		protected virtual void Dispose(bool disposing)
		{
			// disposedValue makes repeated Dispose calls a no-op after the first.
			if (!disposedValue)
			{
				if (disposing)
				{
					this.Process.Dispose();
				}

				disposedValue = true;
			}
		}
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		public static Func<Process, IWProcess> CreateInstance { get; set; } = (proc) => { return new WProcess(proc); };

		public static Func<IWProcess> GetCurrentProcess { get; set; } = () =>
		{
			return CreateInstance(Process.GetCurrentProcess());
		};

		/// <summary>
		/// startInfo.Object is the underlying ProcessStartInfo, so settings made through the
		/// wrapper are what Process.Start receives.
		/// </summary>
		public static Func<IWProcessStartInfo, IWProcess> StartWithStartInfo { get; set; } = (IWProcessStartInfo startInfo) =>
		{
			return CreateInstance(Process.Start(startInfo.Object));
		};
		public static Func<string, IWProcess> StartWithFileName { get; set; } = (fileName) =>
		{
			return CreateInstance(Process.Start(fileName));
		};

		public static Func<string, IWProcess[]> GetProcessesByName { get; set; } = (processName) =>
		{
			List<IWProcess> lst = new List<IWProcess>();
			// Any failure while listing yields an empty array rather than an exception.
			try
			{
				Process[] processes = Process.GetProcessesByName(processName);
				if (processes != null && processes.Length > 0)
				{
					foreach (Process p in processes)
					{
						lst.Add(CreateInstance(p));
					}
				}
			}
			catch (Exception)
			{
			}
			return lst.ToArray();
		};
		public static Func<int, IWProcess> GetProcessById { get; set; } = (int pid) =>
		{
			try
			{
				Process proc = null;
				// Process.GetProcessById throws ArgumentException when no process has that id, so
				// an exited process comes back as null here.
				proc = Process.GetProcessById(pid);
				return proc is null ? null : CreateInstance(proc);
			}
			catch (Exception)
			{
			}
			return null;
		};
	}
}
