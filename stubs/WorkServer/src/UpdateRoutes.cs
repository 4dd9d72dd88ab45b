// Part of the document-server stand-in (stubs/WorkServer): the update server of the agent.
using System;
using System.IO;

namespace WorkServer
{
    /// <summary>
    /// The agent's update server: the files in the data folder's updates/ (updateinfo.json, the
    /// channels with their products' versions and installer names; the installers), served as
    /// they are at /updates/{file} without sign-in.
    /// </summary>
    public static class UpdateRoutes
    {
        public static void Register(Router router, string dataFolder)
        {
            string folder = Path.Combine(Path.GetFullPath(dataFolder), "updates");
            router.Add("GET", "updates/{file}", call =>
            {
                string file = call["file"];
                string path = Path.Combine(folder, file);
                if (file.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || file.StartsWith(".") || !File.Exists(path))
                {
                    throw ApiException.NotFound("update file " + file);
                }
                string type = file.EndsWith(".json", StringComparison.OrdinalIgnoreCase) ? "application/json; charset=utf-8" : "application/octet-stream";
                call.Bytes(File.ReadAllBytes(path), type, null);
            }, anonymous: true);
        }
    }
}
