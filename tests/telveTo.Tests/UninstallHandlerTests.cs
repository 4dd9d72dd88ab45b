/*
 * The test class itself plays the caller: as IWAppInfoManager it names the product and hands
 * WUninstallHandler the GUIDs it seeded, and as IProgress it records every reported status in
 * order. Products are seeded as Uninstall keys in a temp registry whose path is set in the static
 * constructor, before any registry use. Each test gets its own folder under the temp path, and
 * Dispose removes it along with the registry folder. Tests then check the return code, which keys
 * and install folders remain, and the status sequence.
 */
using System;
using System.Collections.Generic;
using System.IO;
using imInstallerInterface;
using jalvoTra;
using Microsoft.Win32;
using Xunit;

namespace telveTo.Tests
{
	/// <summary>
	/// WUninstallHandler driving the stand-in uninstaller and the cleanup tool (lanviBex.exe) on
	/// products seeded in a temp registry (MONO_REGISTRY_PATH, inherited by both programs).
	/// </summary>
	public class UninstallHandlerTests : IDisposable, IWAppInfoManager, IProgress<ProgressReport>
	{
		private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
		/// <summary>
		/// One path for all tests of the class; Dispose deletes this folder after each test.
		/// </summary>
		private static readonly string Registry = Path.Combine(Path.GetTempPath(), "telveTo.Tests-registry");
		private readonly string _root = Path.Combine(Path.GetTempPath(), "telveTo-" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Every status passed to Report, in order; tests read the last entry to see how a run
		/// ended.
		/// </summary>
		private readonly List<EStatus> _statuses = new List<EStatus>();
		/// <summary>
		/// GUIDs of the seeded current product and its bundle; both stay null when a test does not
		/// call SeedProduct, and then GetCurrentProduct and GetCurrentBundle return null.
		/// </summary>
		private string _product;
		private string _bundle;

		static UninstallHandlerTests()
		{
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Registry);
		}

		public UninstallHandlerTests()
		{
			Directory.CreateDirectory(_root);
			// The handler's log goes into the test folder; Dispose resets it to null before
			// deleting that folder.
			WLogger.LogFile = Path.Combine(_root, "uninstall.log");
		}

		public void Dispose()
		{
			WLogger.LogFile = null;
			Directory.Delete(_root, true);
			if (Directory.Exists(Registry)) { Directory.Delete(Registry, true); }
		}

		// The caller's product: "Handler Test" with its bundle.
		public bool RequestUninstall { get; set; }
		public bool CustomLog => true;
		public string ProductName => "Handler Test";
		public IWAppInfo GetCurrentProduct() => _product == null ? null : WRegMgr.GetProcInfoByGuid(_product);
		public IWAppInfo GetCurrentBundle() => _bundle == null ? null : WRegMgr.GetProcInfoByGuid(_bundle);
		public IWAppInfo GetDependentPackage(IWAppInfo appInfo) => null;
		public void Report(ProgressReport value) => _statuses.Add(value.Status);

		private string Folder(string name) => Path.Combine(_root, name);

		/// <summary>
		/// Writes one Uninstall key under a new upper-case GUID in braces; a null folder stores an
		/// empty InstallLocation and creates no files, and absent strings are written as empty
		/// values rather than left out.
		/// </summary>
		private static string Seed(string name, string version, string folder, string uninstallString = null, string bundleCachePath = null)
		{
			var guid = "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}";
			// app.dll gives the install folder content, so tests can see whether the folder itself
			// was removed.
			if (folder != null) { Directory.CreateDirectory(folder); File.WriteAllText(Path.Combine(folder, "app.dll"), version); }
			using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(UninstallKey + guid))
			{
				key.SetValue("DisplayName", name);
				key.SetValue("DisplayVersion", version);
				key.SetValue("InstallLocation", folder ?? "");
				key.SetValue("UninstallString", uninstallString ?? "");
				key.SetValue("BundleCachePath", bundleCachePath ?? "");
			}
			return guid;
		}

		/// <summary>
		/// True only when the key exists and has the named value; checking "CleanedUp" tests for a
		/// value Seed never writes.
		/// </summary>
		private static bool Has(string guid, string value = "DisplayName")
		{
			using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(UninstallKey + guid))
			{
				return key?.GetValue(value) != null;
			}
		}

		/// <summary>
		/// Seeds the current build with its InstallShield uninstaller and a response file (null: none).
		/// </summary>
		private void SeedProduct(string responseResult)
		{
			// The setup.exe copied from the test output folder becomes the uninstaller named in
			// the product's UninstallString, with -removeonly.
			var setupFolder = Folder("InstallShield Installation Information/current");
			Directory.CreateDirectory(setupFolder);
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "setup.exe"), Path.Combine(setupFolder, "setup.exe"));
			_product = Seed("Handler Test", "2.0", Folder("Work10/b2"), $"\"{setupFolder}/setup.exe\" -removeonly");
			_bundle = Seed("Handler Test Bundle", "2.0", null, bundleCachePath: Folder("cache"));
			// With a result, a response file listing a single dialog is written next to setup.exe;
			// with null, no uninstall.iss exists.
			if (responseResult != null)
			{
				File.WriteAllLines(Path.Combine(setupFolder, "uninstall.iss"), new[] { "[InstallShield Silent]", "Version=v7.00", "File=Response File",
					$"[{_product}-DlgOrder]", $"Dlg0={_product}-SdWelcomeMaint-0", "Count=1", $"[{_product}-SdWelcomeMaint-0]", responseResult });
			}
		}

		[Fact]
		public async System.Threading.Tasks.Task UninstallRunsTheUninstallerThenCleansUpOlderBuildsAndMarksTheBundle()
		{
			// The 1.0 build has the same name as the current product and differs only in version
			// and folder.
			var old = Seed("Handler Test", "1.0", Folder("Work10/b1"));
			SeedProduct("Result=303");

			// 0 means success; afterwards both builds' keys and folders must be gone and the
			// bundle key must have gained CleanedUp.
			Assert.Equal(0, await WUninstallHandler.CreateInstance(this).StartUninstallAsync(this));

			Assert.False(Has(_product) || Directory.Exists(Folder("Work10/b2")));
			Assert.False(Has(old) || Directory.Exists(Folder("Work10/b1")));
			Assert.True(Has(_bundle, "CleanedUp"));
			Assert.Contains(EStatus.succeeded, _statuses);
			// succeeded must appear somewhere in the list, but cleanSucceeded must be the final
			// status.
			Assert.Equal(EStatus.cleanSucceeded, _statuses[_statuses.Count - 1]);
		}

		[Fact]
		public async System.Threading.Tasks.Task AMissingOrRefusingResponseFileStopsBeforeCleanup()
		{
			var old = Seed("Handler Test", "1.0", Folder("Work10/b1"));
			SeedProduct(null);
			// With no response file the handler must return -1.
			Assert.Equal(-1, await WUninstallHandler.CreateInstance(this).StartUninstallAsync(this));

			// A response file with only its header lacks the dialog sections, and the failure text
			// passed through UninstallFailed must say so.
			File.WriteAllText(Folder("InstallShield Installation Information/current/uninstall.iss"), "[InstallShield Silent]");
			var handler = WUninstallHandler.CreateInstance(this);
			string failure = null;
			handler.UninstallFailed += (s, e) => failure = e.Message;
			Assert.NotEqual(0, await handler.StartUninstallAsync(this));

			Assert.Equal(EStatus.failed, handler.Status);
			Assert.Contains("ResultCode -3: Required data not found in the response file.", failure);
			// After a failed uninstall, both keys and the old folder stay and cleanup never
			// starts.
			Assert.True(Has(_product) && Has(old) && Directory.Exists(Folder("Work10/b1")));
			Assert.DoesNotContain(EStatus.cleanStarted, _statuses);
		}

		[Fact]
		public async System.Threading.Tasks.Task WithNoProductLeftTheUninstallGoesStraightToCleanup()
		{
			// SeedProduct is not called, so _product and _bundle stay null.
			var old = Seed("Handler Test", "1.0", Folder("Work10/b1"));

			Assert.Equal(0, await WUninstallHandler.CreateInstance(this).StartUninstallAsync(this));

			Assert.False(Has(old) || Directory.Exists(Folder("Work10/b1")));
			Assert.Equal(EStatus.cleanSucceeded, _statuses[_statuses.Count - 1]);
		}

		[Fact]
		public async System.Threading.Tasks.Task StandaloneCleanupKeepsTheLatestBuild()
		{
			var old = Seed("Handler Test", "1.0", Folder("Work10/b1"));
			var latest = Seed("Handler Test", "2.0", Folder("Work10/b2"));

			// Of two builds with the same name, cleanup alone must remove 1.0 and keep 2.0 with
			// its folder.
			Assert.Equal(0, await WUninstallHandler.CreateInstance(this).StartCleanupAsync(this));

			Assert.False(Has(old) || Directory.Exists(Folder("Work10/b1")));
			Assert.True(Has(latest) && Directory.Exists(Folder("Work10/b2")));
		}
	}
}
