using System.IO;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>Downloads the field captions of the server's preferred library (Configs\&lt;server&gt;\captions.json).</summary>
    public class WCaptionConfig : WServerDownload
    {
        public WCaptionConfig(IiClientV2 restService, string serverDisplayName) : base(restService, serverDisplayName)
        {
        }

        /// <summary>Where the captions of the server of this name are kept.</summary>
        public static string FileOf(string serverDisplayName) => Path.Combine(FolderOf(serverDisplayName), "captions.json");

        protected override void Download(IWWeldaVoServer server, string folder)
        {
            int result = RestService.GetCaptionsByIDs(null, out string json);
            Save(result, json, FileOf(ServerDisplayName));
        }
    }
}
