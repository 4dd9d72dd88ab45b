/*
 * Asks the server's REST agency for the preferred library's document types and saves them as
 * indented JSON in typesmapping.json.
 */
using System.IO;
using Newtonsoft.Json;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>Downloads the document types of the server's preferred library (Configs\&lt;server&gt;\typesmapping.json).</summary>
    public class WTypesMapping : WServerDownload
    {
        public WTypesMapping(IiClientV2 restService, string serverDisplayName) : base(restService, serverDisplayName)
        {
        }

        protected override void Download(IWWeldaVoServer server, string folder)
        {
            // A null server or a null answer gives null types, and Save gets -1 and no JSON;
            // otherwise it gets 0 and the JSON.
            IWAppType[] types = server?.RestAgency.MiscAgent.GetDocumentTypes(null, null);
            Save(types == null ? -1 : 0, types == null ? null : JsonConvert.SerializeObject(types, Formatting.Indented), Path.Combine(folder, "typesmapping.json"));
        }
    }
}
