using System;
using System.IO;
using System.Net;
using Newtonsoft.Json.Linq;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;

namespace WeldaVo.Server.Rest.Service
{
    public partial class iClientV2 : IiClientV2
    {
        /// <summary>
        /// Lists the setting files of a category (GET customers/{id}/settings/{category}), each
        /// with its name, type, time and absolute download uri.
        /// </summary>
        /// <returns>0 on success, -1 without a session or when the server refused.</returns>
        public int GetSettingFilesInfo(string settingCategory, out IWConfigFileInfos fileinfos, ref string strjson)
        {
            Log.TraceEnter();
            fileinfos = null;
            if (!TokenExists())
            {
                Log.TraceExit("return : -1, reason: no connection");
                return -1;
            }

            string url = CustomerRestEndPoint + string.Format(REST_GET_APP_SETTINGS, Uri.EscapeDataString(settingCategory));
            JObject jsonObj = ExecuteHttpGetRequest(url, ref strjson);
            if (jsonObj?[JSON_FIELD_LABEL_DATA] is JToken dataToken)
            {
                fileinfos = new WConfigFileInfos();
                foreach (JToken item in dataToken.Children())
                {
                    IWConfigFileInfo fileinfo = CreateConfigFileInfoFromToken(item);
                    if (fileinfo != null)
                    {
                        fileinfos.AddItem(fileinfo);
                    }
                }
            }

            Log.TraceExit($"requestUrl : {url}, op-id : {m_strOpId}.");
            return m_iLastHttpReturnCode == (int)HttpStatusCode.OK ? 0 : -1;
        }

        /// <summary>Downloads one setting file from its absolute uri into filePath.</summary>
        /// <returns>0 on success, else -1 with the reason in strjson.</returns>
        public int GetSettingFile(string settingFileUri, string filePath, ref string strjson)
        {
            if (!TokenExists() || string.IsNullOrWhiteSpace(filePath))
            {
                strjson = "no connection or no file path";
                return -1;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath)));
            HttpWebRequest request = createHttpWebRequest(settingFileUri);
            if (request == null)
            {
                strjson = "invalid uri " + settingFileUri;
                return -1;
            }
            request.Method = WebRequestMethods.Http.Get;
            if (!ExecuteHttpGetStreamRequest(request, filePath))
            {
                strjson = m_lastError;
                return -1;
            }
            return 0;
        }
    }
}
