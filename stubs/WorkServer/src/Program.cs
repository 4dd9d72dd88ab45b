// Part of the document-server stand-in (stubs/WorkServer): command line and listener loop.
using System;
using System.Net;
using System.Threading;

namespace WorkServer
{
    /// <summary>
    /// Starts the stand-in document server:
    /// <c>mono WorkServer.exe --port &lt;p&gt; --data &lt;folder&gt; [--seed &lt;file.json&gt;]</c>.
    /// It listens on 127.0.0.1 only and serves every request through the <see cref="Router"/>.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 0;
            string dataFolder = null;
            string seedFile = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port":
                        int.TryParse(args[i + 1], out port);
                        break;
                    case "--data":
                        dataFolder = args[i + 1];
                        break;
                    case "--seed":
                        seedFile = args[i + 1];
                        break;
                }
            }
            if (port <= 0 || string.IsNullOrEmpty(dataFolder))
            {
                Console.Error.WriteLine("usage: mono WorkServer.exe --port <p> --data <folder> [--seed <file.json>]");
                return 2;
            }

            string baseUrl = $"http://127.0.0.1:{port}/";
            var router = new Router(Store.Open(dataFolder, seedFile), baseUrl);
            AuthRoutes.Register(router);
            UserRoutes.Register(router);
            FolderRoutes.Register(router);
            DocumentRoutes.Register(router);
            EmailRoutes.Register(router);
            SettingsRoutes.Register(router);
            ShareRoutes.Register(router);
            CloudEMRoutes.Register(router);
            PickerRoutes.Register(router);
            WebRoutes.Register(router);
            UpdateRoutes.Register(router, dataFolder);

            var listener = new HttpListener();
            listener.Prefixes.Add(baseUrl);
            listener.Start();
            Console.WriteLine($"WorkServer listening on {baseUrl} (REST base {baseUrl}{Router.Api}), data in {dataFolder}");
            while (listener.IsListening)
            {
                HttpListenerContext context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => router.Handle(context));
            }
            return 0;
        }
    }
}
