using System;
using System.IO;
using System.Linq;
using System.Reflection;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using weldaVo.Work.Tools;

namespace iwWCS
{
    /// <summary>
    /// Makes the filing service's plug-in host (WCSPlugInHost, the host of this process) and loads
    /// the plug-ins the agent downloaded from each server (Configs\&lt;server&gt;\Plugins\*.dll):
    /// each public class there with a constructor taking the host is made with it, so that it
    /// can subscribe to the host's notifications.
    /// </summary>
    public static class WCSPluginLoader
    {
        public static void LoadPlugIns()
        {
            var host = new WCSPlugInHost();
            string sRoot = WConfigFileDownload.ConfigFolder;
            if (!Directory.Exists(sRoot))
            {
                return;
            }
            foreach (string sPluginsFolder in Directory.GetDirectories(sRoot).Select(s => Path.Combine(s, "Plugins")).Where(Directory.Exists))
            {
                foreach (string sFile in Directory.GetFiles(sPluginsFolder, "*.dll"))
                {
                    try
                    {
                        foreach (Type type in Assembly.LoadFrom(sFile).GetExportedTypes().Where(t => t.IsClass && !t.IsAbstract))
                        {
                            ConstructorInfo ctor = type.GetConstructors().FirstOrDefault(c => c.GetParameters().Length == 1
                                && c.GetParameters()[0].ParameterType.IsAssignableFrom(typeof(WCSPlugInHost)));
                            if (ctor != null)
                            {
                                ctor.Invoke(new object[] { host });
                                Log.Info("Loaded plug-in " + type.FullName);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        WProdCloudLog.PublishException(ExceptionType.Error, ex, "Plug-in " + sFile);
                    }
                }
            }
        }
    }
}
