using System;
using System.Linq;

namespace OfficeHost
{
    /// <summary>
    /// Plays Office for one of the add-ins (word, excel, powerpoint, visio or project): loads it
    /// in the stand-in host, reads its ribbon, opens a server document from the ribbon, edits,
    /// saves (Ctrl+S) and closes it (the host's events), and asks the automation object and the
    /// server what came of it. The server is the one the user's settings name (README: the
    /// stand-in server).
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length < 1 || !OfficeHostRun.HostNames.Contains(args[0].ToLowerInvariant()))
            {
                Console.Error.WriteLine("usage: OfficeHost.exe word|excel|powerpoint|visio|project [document id, default DB1!1.1]");
                return 2;
            }

            using (var run = new OfficeHostRun(args[0]))
            {
                if (args.Length > 1)
                    run.ChosenDocument = args[1];
                run.Load();
                Console.WriteLine($"loaded {run.Ribbon.GetType().Name}: {run.CustomUI.Length} characters of ribbon XML, tab '{run.Press("weldaVo.TabWorkSite", "getLabel")}'; automation: {run.Automation.CheckConnectivityStatus()}, servers {run.Automation.GetAvailableServers()}");

                Console.WriteLine($"press '{run.Press("weldaVo.WorkSiteOpen", "getLabel")}', choose {run.ChosenDocument}");
                run.Press("weldaVo.WorkSiteOpen");
                run.Idle();
                Console.WriteLine($"open: {run.ActiveDocumentName}; server: {run.ServerState()}");

                run.Type("Edited in the " + args[0] + " stand-in");
                run.Save();
                run.Idle();
                Console.WriteLine($"save (Ctrl+S): '{run.Press("weldaVo.WorkSiteSaveAsVersion", "getLabel")}' enabled: {run.Press("weldaVo.WorkSiteSaveAsVersion", "getEnabled")}");

                run.Close();
                run.Idle();
                Console.WriteLine($"close: open now {run.ActiveDocumentName ?? "none"}; server: {run.ServerState()}; automation: {run.Automation.CheckConnectivityStatus()}");
            }
            return 0;
        }
    }
}
