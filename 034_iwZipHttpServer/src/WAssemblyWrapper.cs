using System.Reflection;

namespace iwZipHttpServer
{
    /// <summary>
    /// Facts about this assembly for the answers of the server.
    /// </summary>
    public static class WAssemblyWrapper
    {
        public static string GetExecutingAssembly_Version()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
    }
}
