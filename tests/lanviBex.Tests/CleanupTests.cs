/*
 * Runs the cleanup tool through WProgram.Execute with /S and a job switch: /ID guid removes one
 * product, /K name keeps the latest build, /X name removes every build, and /UNINSTALL with /LOC
 * adds the product's own install folder. Installed.Product seeds a product with a name, version
 * and folder, and Installed.Has reports whether its entry remains. RunOffice writes a mark file
 * that ties a live process to an install folder. The tool must not remove a marked build while
 * that process runs, and it returns -1 when that happens. Dispose kills the processes still
 * running and deletes the temp folder, the mark files and Installed.Registry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using imInstallerInterface;
using Xunit;

namespace lanviBex.Tests
{
	/// <summary>
	/// The cleanup tool's jobs through WProgram.Execute, as root, on products seeded in a temp registry.
	/// </summary>
	public class CleanupTests : IDisposable
	{
		private readonly string _root = Path.Combine(Path.GetTempPath(), "lanviBex-" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Mark files are read from a folder beside the test assembly, so Dispose must delete it or
		/// later tests would see stale marks.
		/// </summary>
		private readonly string _markFiles = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "mark files");
		private readonly List<Process> _running = new List<Process>();

		public CleanupTests()
		{
			Directory.CreateDirectory(_root);
		}

		public void Dispose()
		{
			// HasExited skips processes a test has already ended; Kill on one that has exited
			// would throw.
			_running.ForEach(p => { if (!p.HasExited) { p.Kill(); p.WaitForExit(); } });
			Directory.Delete(_root, true);
			if (Directory.Exists(_markFiles)) { Directory.Delete(_markFiles, true); }
			if (Directory.Exists(Installed.Registry)) { Directory.Delete(Installed.Registry, true); }
		}

		private string Folder(string name) => Path.Combine(_root, name);

		/// <summary>
		/// Starts "winword" and writes its mark file: it runs the build installed in folder.
		/// </summary>
		private void RunOffice(string folder)
		{
			var process = Installed.Run("winword", _root);
			_running.Add(process);
			Directory.CreateDirectory(_markFiles);
			// The mark file names the process id and the folder that process runs from.
			File.WriteAllText(Path.Combine(_markFiles, "winword.json"), $"{{\"ProcessId\":{process.Id},\"InstallLocation\":\"{folder}\"}}");
		}

		[Fact]
		public void RemovesOneProductByGuid()
		{
			var guid = Installed.Product("Guid Test", "1.0", Folder("a"));
			var other = Installed.Product("Guid Test", "2.0", Folder("b"));

			// /ID removes only this build: its product entry, its Installer\Dependencies key and
			// its folder. The 2.0 build with the same name stays.
			Assert.Equal(0, WProgram.Execute(new[] { "/S", "/ID", guid }));

			Assert.False(Installed.Has(guid));
			Assert.Null(Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(@"Installer\Dependencies\" + guid));
			Assert.False(Directory.Exists(Folder("a")));
			Assert.True(Installed.Has(other));
			Assert.True(Directory.Exists(Folder("b")));
		}

		[Fact]
		public void AGuidThatIsNotInstalledFails()
		{
			Assert.Equal(-1, WProgram.Execute(new[] { "/S", "/ID", "{00000000-0000-0000-0000-000000000001}" }));
		}

		[Fact]
		public void KeepLatestRemovesOlderBuildsButNotOneARunningOfficeAppMarks()
		{
			var inUse = Installed.Product("Keep Test", "1.0", Folder("b1"));
			var old = Installed.Product("Keep Test", "2.0", Folder("b2"));
			var latest = Installed.Product("Keep Test", "3.0", Folder("b3"));
			RunOffice(Folder("b1"));

			// Version 2.0 is removed and 3.0, the latest, is kept. Version 1.0 survives because
			// the marked process runs from b1, and that blocked removal makes the result -1.
			Assert.Equal(-1, WProgram.Execute(new[] { "/S", "/K", "Keep Test" }));

			Assert.True(Installed.Has(inUse) && Directory.Exists(Folder("b1")));
			Assert.False(Installed.Has(old) || Directory.Exists(Folder("b2")));
			Assert.True(Installed.Has(latest) && Directory.Exists(Folder("b3")));
		}

		[Fact]
		public void RemoveAllRemovesEveryBuild()
		{
			var first = Installed.Product("All Test", "1.0", Folder("b1"));
			var second = Installed.Product("All Test", "2.0", Folder("b2"));

			// /X removes both builds and both folders, with no running process in the way.
			Assert.Equal(0, WProgram.Execute(new[] { "/S", "/X", "All Test" }));

			Assert.False(Installed.Has(first) || Installed.Has(second));
			Assert.False(Directory.Exists(Folder("b1")) || Directory.Exists(Folder("b2")));
		}

		[Fact]
		public void UninstallWaitsForRunningAppsThenRemovesTheOtherBuildsAndCleansTheWorkFolder()
		{
			// The product's own uninstaller has removed the current build's entry but left its folder.
			var old = Installed.Product("Uninstall Test", "1.0", Folder("Work10/b1"));
			// b2, the /LOC folder, still holds a log file, and left-over is an extra folder in the
			// work folder. Both must be gone after a successful run.
			File.WriteAllText(Path.Combine(Directory.CreateDirectory(Folder("Work10/b2")).FullName, "weldaVoStayExec.log"), "");
			Directory.CreateDirectory(Folder("Work10/left-over"));
			var args = new[] { "/S", "/X", "Uninstall Test", "/UNINSTALL", "/LOC", Folder("Work10/b2") };
			RunOffice(Folder("Work10/b1"));

			// While the marked process runs, the run fails and removes nothing, not even the /LOC
			// folder.
			Assert.Equal(-1, WProgram.Execute(args));
			Assert.True(Installed.Has(old) && Directory.Exists(Folder("Work10/b2")));

			// Each process is killed and waited for, so none is running when the tool runs again.
			_running.ForEach(p => { p.Kill(); p.WaitForExit(); });
			Assert.Equal(0, WProgram.Execute(args));

			Assert.False(Installed.Has(old));
			// The second run removes the old build and then every folder under Work10.
			Assert.Empty(Directory.GetDirectories(Folder("Work10")));
		}

		[Fact]
		public void BadSwitchesFail()
		{
			var shown = new List<string>();
			// Message boxes are captured instead of shown, so the test can see which switches show
			// one.
			WMessageBoxEx.Show = (text, caption, buttons, icon) => { shown.Add(text); return DialogResult.OK; };

			// No arguments, an unknown switch, and /LOC, /L or /PN given without a value all fail
			// without a message. Only /? shows the missing-product-info text.
			Assert.Equal(-1, WProgram.Execute(new string[0]));
			Assert.Equal(-1, WProgram.Execute(new[] { "/Q" }));
			Assert.Equal(-1, WProgram.Execute(new[] { "/S", "/LOC" }));
			Assert.Equal(-1, WProgram.Execute(new[] { "/S", "/L" }));
			Assert.Equal(-1, WProgram.Execute(new[] { "/S", "/PN" }));
			Assert.Empty(shown);
			Assert.Equal(-1, WProgram.Execute(new[] { "/?" }));
			Assert.Equal(new[] { telveToRes.LocalizableResources.ERR_MISSING_PRODUCTINFO }, shown);
		}

		[Fact]
		public void RefusesToRunWithoutAdminRights()
		{
			var guid = Installed.Product("Admin Test", "1.0", Folder("a"));
			// The seeded registry and the temp folder are opened up so that the unprivileged child
			// fails on its rights and not on file access.
			Process.Start("chmod", $"-R a+rwX \"{Installed.Registry}\" \"{_root}\"").WaitForExit();
			var xauth = Path.Combine(_root, "xauth");
			// A readable copy of the X authority file lets the child process connect to the X
			// display.
			File.Copy(Environment.GetEnvironmentVariable("XAUTHORITY"), xauth);
			Process.Start("chmod", $"a+r \"{xauth}\"").WaitForExit();
			var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lanviBex.exe");

			// setpriv runs the tool under a different user and group with no supplementary groups.
			var start = new ProcessStartInfo("setpriv", $"--reuid=65534 --regid=65534 --clear-groups mono \"{exe}\" /S /ID {guid}") { UseShellExecute = false };
			start.EnvironmentVariables["XAUTHORITY"] = xauth;
			// HOME points at the temp folder, which the child can write to.
			start.EnvironmentVariables["HOME"] = _root;
			using (var process = Process.Start(start))
			{
				process.WaitForExit();
				Assert.Equal(255, process.ExitCode);
			}
			// The refused run leaves the product entry and its folder in place.
			Assert.True(Installed.Has(guid));
			Assert.True(Directory.Exists(Folder("a")));
		}
	}
}
