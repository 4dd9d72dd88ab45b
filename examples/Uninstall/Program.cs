using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using imInstallerInterface;
using jalvoTra;
using Microsoft.Win32;
using telveTo;

namespace Uninstall
{
    /// <summary>
    /// Plays the installer's maintenance UI for the uninstall handler (010): gives it the product
    /// named on the command line (its builds found by name in the machine's Uninstall keys) and a
    /// progress view, runs the uninstall (the product's uninstaller, then the cleanup tool), and
    /// prints each progress report, the failures the handler raises, and what is left afterwards.
    /// </summary>
    internal class Program : IWAppInfoManager, IProgress<ProgressReport>
    {
        private Program(string productName)
        {
            ProductName = productName;
        }

        public bool RequestUninstall { get; set; }
        public bool CustomLog => false;
        public string ProductName { get; }

        /// <summary>The product's entries (by GUID) in the native and the WOW6432Node Uninstall keys.</summary>
        private Dictionary<string, IWAppInfo> Builds()
        {
            var list = new Dictionary<string, IWAppInfo>();
            WRegMgr.GetRegBaseKey(WRegMgr.UninstallKey, string.Empty, ProductName, RegistryHive.LocalMachine, ref list);
            WRegMgr.GetRegWoW6432ProcInfo(WRegMgr.UninstallWow6432Key, string.Empty, ProductName, ref list);
            return list;
        }

        public IWAppInfo GetCurrentProduct() => WRegMgr.GetCurrentProduct(Builds());
        public IWAppInfo GetCurrentBundle() => Builds().Values.FirstOrDefault(info => info.IsBundle);
        public IWAppInfo GetDependentPackage(IWAppInfo appInfo) => null;

        public void Report(ProgressReport value)
        {
            Console.WriteLine($"progress: {value.Status} {value.PercentComplete}%{(value.ExitCode == null ? "" : " exit " + value.ExitCode)}{(string.IsNullOrEmpty(value.Output) ? "" : " " + value.Output.Trim())}");
        }

        private static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Uninstall.exe \"product name\"");
                return 2;
            }
            var caller = new Program(args[0]);
            IWAppInfo product = caller.GetCurrentProduct();
            Console.WriteLine(product == null ? $"no build of {args[0]} is installed" : $"uninstalling {product.DisplayName} {product.Guid} from {product.InstallLocation} with {product.UninstallString}");

            IWUninstallHandler handler = WUninstallHandler.CreateInstance(caller);
            handler.UninstallCancelled += (s, e) => Console.WriteLine("cancelled: the product's programs could not be closed");
            handler.UninstallFailed += (s, e) => Console.WriteLine($"uninstall failed: {e.Message} (log {e.LogFile})");
            handler.CleanupFailed += (s, e) => Console.WriteLine($"cleanup failed: {e.Message} (log {e.LogFile})");
            int result = handler.StartUninstallAsync(caller).GetAwaiter().GetResult();

            Console.WriteLine($"result {result}, status {handler.Status}, log {WLogger.LogFile}");
            if (product != null)
            {
                Console.WriteLine($"Uninstall key {product.Guid}: {(WRegMgr.GetProcInfoByGuid(product.Guid) == null ? "gone" : "still there")}; folder {product.InstallLocation}: {(Directory.Exists(product.InstallLocation) ? "still there" : "gone")}");
            }
            Console.WriteLine($"builds of {args[0]} left: {caller.Builds().Count}");
            return result;
        }
    }
}
