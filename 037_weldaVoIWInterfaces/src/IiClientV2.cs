/*
 * Declares the low-level REST client behind a server: connection settings, token and login state,
 * then request methods. Most requests return an int status, pass the response text back through a
 * ref or out strjson string, and put typed results in out parameters. LastHttpStatusCode and
 * LastError are get-only values beside those results.
 */
using System.Collections.Generic;

namespace weldaVo.IWInterfaces
{
    /// <summary>The REST client of the document server.</summary>
    public interface IiClientV2
    {
        string Domain { get; }
        string ExtensionID { get; set; }
        int LastHttpStatusCode { get; }
        string ServerUrl { get; set; }
        object Token { get; set; }
        IWUser LoginUser { get; set; }
        string UserID { get; }
        string CustomerID { get; }
        string[] Databases { get; }
        string[] FarDatabases { get; }
        string RestHostUrl { get; }
        string RestUrl { get; }
        string LastError { get; }
        /// <summary>
        /// Takes the REST URL, the server URL and two keys, and returns an int status rather than
        /// throwing by signature.
        /// </summary>
        int Initialize(string resturl, string serverUrl, string appkey, string clientkey);
        int AutoLogin(bool bSilentLogin = false);
        void Logout();
        int GetConfigurations(out Dictionary<string, string> configurations, out string strjson);
        void RefreshToken();
        /// <summary>
        /// strjson is passed by ref, so callers must hand in an initialised string and read the
        /// updated text after the call.
        /// </summary>
        int EmailFilingRequest(IWObjects requestList, string database, ref string strjson);
        int GetConfigFilesInfo(string appname, string database, out IWConfigFileInfos fileinfos, ref string strjson);
        int GetSettingFilesInfo(string settingCategory, out IWConfigFileInfos fileinfos, ref string strjson);
        int GetSettingFile(string settingFileUri, string filePath, ref string strjson);
        /// <summary>
        /// ids defaults to null and limit to 0, so callers may pass only the database and the out
        /// strjson.
        /// </summary>
        int GetCaptionsByIDs(string database, out string strjson, string ids = null, int limit = 0);
        int GetDmsFolder(IWObject idObj, string sourceTag, out IWFolder fld, ref string strJson);
        int GetFilingFolders(string strDatabase, string userid, out IWObjects filingflds, ref string strjson);
        int GetWorkspace(IWObject idObj, out IWWorkspace wks, ref string strjson);
        int SearchUserBySmtpAddress(string database, string userSmtpAddress, out List<IWUser> users, ref string strjson);
        /// <summary>
        /// The checkout info is passed by ref, so the call can both read the caller's value and
        /// replace it.
        /// </summary>
        int LockDocument(IWObject doc, ref IWCheckoutInfo wDocCheckoutInfo, ref string strjson);
        int DeleteDocumentLock(IWObject docObj, ref IWDocument updatedDoc, ref string strjson);
        /// <summary>
        /// The history type defaults to DocumentActivity_Export when callers omit it.
        /// </summary>
        int GetDocumentFile(IWObject wDoc, string path, IWDocumentHistoryType hisoryType = IWDocumentHistoryType.DocumentActivity_Export);
        int UpdateDocumentHistory(IWDocument doc, IWDocumentHistory docHist, ref string strjson);
        /// <summary>
        /// Takes the file to upload and a separate ideal path, plus a lock option. The updated
        /// document comes back through an out parameter.
        /// </summary>
        int UpdateDocumentWithProfile(IWDocument docprofile, string uploadFilePath, string updateIdealFilePath, IWEnumFileLockOption lockOption, out IWDocument updatedDoc, ref string strjson);
        /// <summary>
        /// Adds audit comments to the upload, and the new version comes back through an out
        /// parameter.
        /// </summary>
        int UploadAsNewVersion(IWObject docObj, IWDocument docprofile, string uploadFilePath, string newVerIdealPath, IWEnumFileLockOption lockOption, string auditComments, out IWDocument newVer, ref string strjson);
    }
}
