using System.Diagnostics;
using jalvoTra;
using Xunit;

namespace jalvoTra.Tests
{
	/// <summary>
	/// Process lookup, start, kill and wait through WProcess, and the child-process check.
	/// </summary>
	[Collection("static delegates")]
	public class ProcessTests
	{
		[Fact]
		public void AStartedProcessIsFoundByIdUntilItIsKilled()
		{
			IWProcessStartInfo startInfo = WProcessStartInfo.CreateInstance();
			startInfo.FileName = "/bin/sleep";
			startInfo.Arguments = "30";
			startInfo.UseShellExecute = false;

			using (IWProcess process = WProcess.StartWithStartInfo(startInfo))
			{
				Assert.NotNull(WProcess.GetProcessById(process.Id));
				Assert.True(WProcessManager.AnyProcessRunning(new[] { process }));

				process.Kill();
				Assert.True(process.WaitForExit(5000));
				Assert.Null(WProcess.GetProcessById(process.Id));
				Assert.False(WProcessManager.AnyProcessRunning(new[] { process }));
			}
		}

		[Fact]
		public void GetProcessesByNameFindsTheCurrentProcess()
		{
			IWProcess current = WProcess.GetCurrentProcess();

			Assert.Contains(WProcess.GetProcessesByName(current.ProcessName), p => p.Id == current.Id);
			Assert.Empty(WProcess.GetProcessesByName("no-such-process-name"));
		}

		[Fact]
		public void ChildProcessCheckGivesAnEmptyListWhereTheProcessQueryIsNotAvailable()
		{
			// WMI is Windows only: the query fails, the failure is logged and no child is reported.
			Assert.Empty(WProcessManager.GetChildProcess(Process.GetCurrentProcess().Id));
			Assert.Empty(WProcessManager.GetChildProcess(0));
			Assert.False(WProcessManager.AnyChildProcessRunning(0));
		}
	}
}
